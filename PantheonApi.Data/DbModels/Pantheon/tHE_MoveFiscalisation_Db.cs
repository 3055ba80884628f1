using Dapper.Contrib.Extensions;
using PantheonApi.Common;
using System;

namespace PantheonApi.Data.DbModels.Pantheon
{
	[Table("tHE_MoveFiscalisation")]
	public class tHE_MoveFiscalisation_Db
	{
		public string acKey { get; set; }
		public string acWorkPlace { get; set; }
		public int anFiscalDevice { get; set; }
		public int anFiscalNumber { get; set; }
		public string acZIK { get; set; }
		public string acJIR { get; set; }
		public DateTime? adTimeIns { get; set; }
		public int? anUserIns { get; set; }
		public DateTime? adTimeChg { get; set; }
		public int? anUserChg { get; set; }
		public int anQId { get; set; }
		public string acDocType { get; set; }
		public string acYearInv { get; set; }
		public string acError { get; set; }
		public DateTime? adFiscalDate { get; set; }
		public string acFiscalDevice { get; set; }
	}

	public static class tHE_MoveFiscalisation_Db_Validator
	{
		public static ValidationResponse Validate(this tHE_MoveFiscalisation_Db cashRegister)
		{
			ValidationResponse r = new ValidationResponse();

			if (String.IsNullOrWhiteSpace(cashRegister.acKey))
			{
				r.AddError("acKey is not set.");
			}
			else if (cashRegister.acKey.Length > 13)
			{
				r.AddError($"acKey length is {cashRegister.acKey.Length}. Max length is 13.");
			}

			if (String.IsNullOrWhiteSpace(cashRegister.acWorkPlace))
			{
				r.AddError("acWorkPlace is not set.");
			}
			else if (cashRegister.acWorkPlace.Length > 20)
			{
				r.AddError($"acWorkPlace length is {cashRegister.acWorkPlace.Length}. Max length is 20.");
			}

			if (!String.IsNullOrWhiteSpace(cashRegister.acZIK) && cashRegister.acZIK.Length > 100)
			{
				r.AddError($"acZIK length is {cashRegister.acZIK.Length}. Max length is 100.");
			}
			if (!String.IsNullOrWhiteSpace(cashRegister.acJIR) && cashRegister.acJIR.Length > 100)
			{
				r.AddError($"acJIR length is {cashRegister.acJIR.Length}. Max length is 100.");
			}

			if (String.IsNullOrWhiteSpace(cashRegister.acDocType))
			{
				r.AddError("acDocType is not set.");
			}
			else if (cashRegister.acDocType.Length > 4)
			{
				r.AddError($"acDocType length is {cashRegister.acDocType.Length}. Max length is 4.");
			}

			if (String.IsNullOrWhiteSpace(cashRegister.acYearInv))
			{
				r.AddError("acYearInv is not set.");
			}
			else if (cashRegister.acYearInv.Length > 4)
			{
				r.AddError($"acYearInv length is {cashRegister.acYearInv.Length}. Max length is 4.");
			}

			return r;
		}
	}
}
