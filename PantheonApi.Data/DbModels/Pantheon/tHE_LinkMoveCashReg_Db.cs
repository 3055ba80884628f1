/*
 * Maps a row of the tHE_LinkMoveCashReg table for Dapper.Contrib; tHE_CashReg_Db holds a list of
 * these in Invoices. No validation is applied to it.
 */
using Dapper.Contrib.Extensions;
using System;

namespace PantheonApi.Data.DbModels.Pantheon
{
	[Table("tHE_LinkMoveCashReg")]
	public class tHE_LinkMoveCashReg_Db
	{
		public string acKey { get; set; }
		public int anNo { get; set; }
		public string acLnkKey { get; set; }
		public int anLnkNo { get; set; }
		public string acType { get; set; }
		public string acTypeA { get; set; }
		public string acTypeB { get; set; }
		/// <summary>
		/// These two are plain float here, while tHE_LinkMoveMove_Db declares columns with the same
		/// names as float?.
		/// </summary>
		public float anFieldNA { get; set; }
		public float anFieldNB { get; set; }
		public int? anUserId { get; set; }
		public DateTime? adDate { get; set; }
		public string acValue { get; set; }
		public int? anUserChg { get; set; }
		public DateTime? adTimeIns { get; set; }
		public DateTime? adTimeChg { get; set; }
		public int? anUserIns { get; set; }
		public int anQId { get; set; }
	}
}
