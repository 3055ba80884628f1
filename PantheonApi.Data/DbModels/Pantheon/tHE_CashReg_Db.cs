/*
 * Maps a cash register document in the tHE_CashReg table for Dapper.Contrib, together with its
 * item rows and linked invoice rows held in memory. Validate first checks the header's own columns
 * and then runs the item validator on every entry in Items. Each item's response is merged into
 * the header's, so one response reports all errors for the whole document. Neither list is written
 * with the header, so storing a document means writing the header, items and links each to its own
 * table.
 */
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using BL4S = PantheonApi.Common;

namespace PantheonApi.Data.DbModels.Pantheon
{
	/// <summary>
	/// Dapper.Contrib uses this name for the header row only; the two lists below are left out of
	/// its column set.
	/// </summary>
	[Table("tHE_CashReg")]
	public class tHE_CashReg_Db
	{
		public string acKey { get; set; }
		public string acDocType { get; set; }
		public string acType { get; set; }
		public DateTime? adDate { get; set; }
		public string acSubject { get; set; }
		public string acDept { get; set; }
		public string acPayMethod { get; set; }
		public int? anClerk { get; set; }
		public decimal anValue { get; set; }
		public decimal anPaid { get; set; }
		public decimal anRefund { get; set; }
		public string acDoc1 { get; set; }
		public DateTime? adDateDoc1 { get; set; }
		public string acDoc2 { get; set; }
		public DateTime? adDateDoc2 { get; set; }
		public string acCurrency { get; set; }
		public string acLocked { get; set; }
		public string acStatus { get; set; }
		public int? anUserIns { get; set; }
		public DateTime? adTimeIns { get; set; }
		public int? anUserChg { get; set; }
		public DateTime? adTimeChg { get; set; }
		public string acNote { get; set; }
		public int anQId { get; set; }

		/// <summary>
		/// Write(false) keeps Dapper.Contrib from treating Items as a column, so inserting or
		/// updating the register does not store its items.
		/// </summary>
		[Write(false)]
		public List<tHE_CashRegItem_Db> Items { get; set; }

		/// <summary>
		/// Also left out of writes, and Validate does not look at these link rows.
		/// </summary>
		[Write(false)]
		public List<tHE_LinkMoveCashReg_Db> Invoices { get; set; }
	}

	public static class tHE_CashReg_Db_Validator
	{
		/// <summary>
		/// acKey and acLocked are the two required strings; every other string is optional and only
		/// checked for length. Amounts, dates and the user fields are not checked.
		/// </summary>
		public static BL4S.ValidationResponse Validate(this tHE_CashReg_Db cashRegister)
		{
			var response = new BL4S.ValidationResponse();

			if (string.IsNullOrWhiteSpace(cashRegister.acKey))
			{
				response.AddError("acKey is not set.");
			}
			else if (cashRegister.acKey.Length > 13)
			{
				response.AddError($"acKey length is {cashRegister.acKey.Length}. Max length is 13.");
			}

			if (!string.IsNullOrWhiteSpace(cashRegister.acDocType) && cashRegister.acDocType.Length > 4)
			{
				response.AddError($"acDocType length is {cashRegister.acDocType.Length}. Max length is 4.");
			}

			if (!string.IsNullOrWhiteSpace(cashRegister.acType) && cashRegister.acType.Length > 1)
			{
				response.AddError($"acType length is {cashRegister.acType.Length}. Max length is 1.");
			}

			if (!string.IsNullOrWhiteSpace(cashRegister.acPayMethod) && cashRegister.acPayMethod.Length > 3)
			{
				response.AddError($"acPayMethod length is {cashRegister.acPayMethod.Length}. Max length is 3.");
			}

			if (!string.IsNullOrWhiteSpace(cashRegister.acDept) && cashRegister.acDept.Length > 30)
			{
				response.AddError($"acDept length is {cashRegister.acDept.Length}. Max length is 30.");
			}

			if (!string.IsNullOrWhiteSpace(cashRegister.acSubject) && cashRegister.acSubject.Length > 30)
			{
				response.AddError($"acSubject length is {cashRegister.acSubject.Length}. Max length is 30.");
			}

			if (!string.IsNullOrWhiteSpace(cashRegister.acDoc1) && cashRegister.acDoc1.Length > 35)
			{
				response.AddError($"acDoc1 length is {cashRegister.acDoc1.Length}. Max length is 35.");
			}

			if (!string.IsNullOrWhiteSpace(cashRegister.acDoc2) && cashRegister.acDoc2.Length > 35)
			{
				response.AddError($"acDoc2 length is {cashRegister.acDoc2.Length}. Max length is 35.");
			}

			if (!string.IsNullOrWhiteSpace(cashRegister.acCurrency) && cashRegister.acCurrency.Length > 3)
			{
				response.AddError($"acCurrency length is {cashRegister.acCurrency.Length}. Max length is 3.");
			}

			// A whitespace-only acLocked counts as unset, and anything longer than one character
			// fails, so exactly one non-blank character is needed to pass.
			if (string.IsNullOrWhiteSpace(cashRegister.acLocked))
			{
				response.AddError("acLocked is not set.");
			}
			else if (cashRegister.acLocked.Length > 1)
			{
				response.AddError($"acLocked length is {cashRegister.acLocked.Length}. Max length is 1.");
			}

			if (!string.IsNullOrWhiteSpace(cashRegister.acStatus) && cashRegister.acStatus.Length > 1)
			{
				response.AddError($"acStatus length is {cashRegister.acStatus.Length}. Max length is 1.");
			}

			// The 4000 limit applies to string.Length, which counts UTF-16 code units rather than
			// characters as displayed.
			if (!string.IsNullOrWhiteSpace(cashRegister.acNote) && cashRegister.acNote.Length > 4000)
			{
				response.AddError($"acNote length is {cashRegister.acNote.Length}. Max length is 4000.");
			}

			// A null Items list is treated as empty, so a header with no items validates without
			// throwing; each entry must still be non-null, because the item validator reads its
			// fields directly.
			foreach (var cashRegisterItem in cashRegister.Items ?? new List<tHE_CashRegItem_Db>())
			{
				response.Merge(cashRegisterItem.Validate());
			}

			return response;
		}
	}
}
