/*
 * Maps a row of the tHE_CashRegItem table for Dapper.Contrib and checks its fields before it is
 * written. The class holds one property per column. The Validate extension runs every check in
 * turn on one instance and adds an error to a single response for each rule that fails, so all
 * problems come back together instead of stopping at the first. tHE_CashReg_Db's validator calls
 * it once for each entry in its Items list.
 */
using Dapper.Contrib.Extensions;
using BL4S = PantheonApi.Common;

namespace PantheonApi.Data.DbModels.Pantheon
{
	/// <summary>
	/// Dapper.Contrib reads the table name from this attribute; no property here is named id or
	/// carries a key attribute.
	/// </summary>
	[Table("tHE_CashRegItem")]
	public class tHE_CashRegItem_Db
	{
		public string acKey { get; set; }
		/// <summary>
		/// Validate requires at least 1 here, so a newly constructed item, which holds 0, fails
		/// until a number is assigned.
		/// </summary>
		public int anNo { get; set; }
		public string acName { get; set; }
		public string acPayMethod { get; set; }
		public decimal anAmount { get; set; }
		public string acLnkKey { get; set; }
		public string acAcct { get; set; }
		public string acCostDrv { get; set; }
		public string acDept { get; set; }
		public int? anEventTypeID { get; set; }
		public string acLinkDoc { get; set; }
		public int? anUserIns { get; set; }
		public System.DateTime? adTimeIns { get; set; }
		public int? anUserChg { get; set; }
		public System.DateTime? adTimeChg { get; set; }
		public int anQId { get; set; }
		public string acTrvlType { get; set; }
	}

	public static class tHE_CashRegItem_Db_Validator
	{
		/// <summary>
		/// acKey is the only required string, at most 13 characters; every other string is optional
		/// and only length-checked, and anAmount and the nullable fields are not checked at all.
		/// </summary>
		public static BL4S.ValidationResponse Validate(this tHE_CashRegItem_Db cashRegItem)
		{
			var response = new BL4S.ValidationResponse();

			if (string.IsNullOrWhiteSpace(cashRegItem.acKey))
			{
				response.AddError("acKey is not set.");
			}
			else if (cashRegItem.acKey.Length > 13)
			{
				response.AddError($"acKey length is {cashRegItem.acKey.Length}. Max length is 13.");
			}

			// Zero and negative numbers fail; for example, anNo = 0 adds "Invalid invoice payment
			// number: 0".
			if (cashRegItem.anNo < 1)
			{
				response.AddError(string.Format("Invalid invoice payment number: {0}", cashRegItem.anNo));
			}

			// A null, empty or whitespace-only value skips the length test, so 60 spaces pass
			// while 51 letters fail; the same pattern covers each optional field below.
			if (!string.IsNullOrWhiteSpace(cashRegItem.acName) && cashRegItem.acName.Length > 50)
			{
				response.AddError($"acName length is {cashRegItem.acName.Length}. Max length is 50.");
			}

			if (!string.IsNullOrWhiteSpace(cashRegItem.acPayMethod) && cashRegItem.acPayMethod.Length > 3)
			{
				response.AddError($"acPayMethod length is {cashRegItem.acPayMethod.Length}. Max length is 3.");
			}

			if (!string.IsNullOrWhiteSpace(cashRegItem.acLnkKey) && cashRegItem.acLnkKey.Length > 15)
			{
				response.AddError($"acLnkKey length is {cashRegItem.acLnkKey.Length}. Max length is 15.");
			}

			if (!string.IsNullOrWhiteSpace(cashRegItem.acAcct) && cashRegItem.acAcct.Length > 13)
			{
				response.AddError($"acAcct length is {cashRegItem.acAcct.Length}. Max length is 13.");
			}

			if (!string.IsNullOrWhiteSpace(cashRegItem.acCostDrv) && cashRegItem.acCostDrv.Length > 16)
			{
				response.AddError($"acCostDrv length is {cashRegItem.acCostDrv.Length}. Max length is 16.");
			}

			if (!string.IsNullOrWhiteSpace(cashRegItem.acDept) && cashRegItem.acDept.Length > 30)
			{
				response.AddError($"acDept length is {cashRegItem.acDept.Length}. Max length is 30.");
			}

			if (!string.IsNullOrWhiteSpace(cashRegItem.acLinkDoc) && cashRegItem.acLinkDoc.Length > 35)
			{
				response.AddError($"acLinkDoc length is {cashRegItem.acLinkDoc.Length}. Max length is 35.");
			}

			if (!string.IsNullOrWhiteSpace(cashRegItem.acTrvlType) && cashRegItem.acTrvlType.Length > 1)
			{
				response.AddError($"acTrvlType length is {cashRegItem.acTrvlType.Length}. Max length is 1.");
			}

			return response;
		}
	}
}
