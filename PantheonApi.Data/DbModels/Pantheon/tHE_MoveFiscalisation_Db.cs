/*
 * Maps a row of the tHE_MoveFiscalisation table for Dapper.Contrib and checks its string columns
 * before it is written. Validate requires acKey, acWorkPlace, acDocType and acYearInv, each with
 * its own maximum length, and only length-checks acZIK and acJIR. Every failed rule adds an error
 * to the same response, which is returned whole. The numeric, date and error columns are not
 * checked.
 */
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
		/// <summary>
		/// Neither int is validated, so their default of 0 passes.
		/// </summary>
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
		public static ValidationResponse Validate(this tHE_MoveFiscalisation_Db fiscalisation)
		{
			ValidationResponse r = new ValidationResponse();

			// Whitespace-only keys count as unset; a set key longer than 13 fails with its actual
			// length in the message.
			if (String.IsNullOrWhiteSpace(fiscalisation.acKey))
			{
				r.AddError("acKey is not set.");
			}
			else if (fiscalisation.acKey.Length > 13)
			{
				r.AddError($"acKey length is {fiscalisation.acKey.Length}. Max length is 13.");
			}

			// Required, at most 20 characters.
			if (String.IsNullOrWhiteSpace(fiscalisation.acWorkPlace))
			{
				r.AddError("acWorkPlace is not set.");
			}
			else if (fiscalisation.acWorkPlace.Length > 20)
			{
				r.AddError($"acWorkPlace length is {fiscalisation.acWorkPlace.Length}. Max length is 20.");
			}

			// Both codes are optional; a blank value is never length-checked, but 101 characters
			// fails.
			if (!String.IsNullOrWhiteSpace(fiscalisation.acZIK) && fiscalisation.acZIK.Length > 100)
			{
				r.AddError($"acZIK length is {fiscalisation.acZIK.Length}. Max length is 100.");
			}
			if (!String.IsNullOrWhiteSpace(fiscalisation.acJIR) && fiscalisation.acJIR.Length > 100)
			{
				r.AddError($"acJIR length is {fiscalisation.acJIR.Length}. Max length is 100.");
			}

			// Required and at most 4 characters, so "ABCDE" gives "acDocType length is 5. Max
			// length is 4."
			if (String.IsNullOrWhiteSpace(fiscalisation.acDocType))
			{
				r.AddError("acDocType is not set.");
			}
			else if (fiscalisation.acDocType.Length > 4)
			{
				r.AddError($"acDocType length is {fiscalisation.acDocType.Length}. Max length is 4.");
			}

			// Required, with the same 4-character limit; a five-character value fails.
			if (String.IsNullOrWhiteSpace(fiscalisation.acYearInv))
			{
				r.AddError("acYearInv is not set.");
			}
			else if (fiscalisation.acYearInv.Length > 4)
			{
				r.AddError($"acYearInv length is {fiscalisation.acYearInv.Length}. Max length is 4.");
			}

			return r;
		}
	}
}
