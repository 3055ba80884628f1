using Dapper.Contrib.Extensions;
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
}
