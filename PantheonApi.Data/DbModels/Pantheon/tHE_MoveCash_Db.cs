/*
 * Maps a row of the tHE_MoveCash table for Dapper.Contrib and checks it before writing. Validate
 * requires acKey and a positive anNo and applies length limits to the optional pay method,
 * currency and name. It adds one error per failed rule to a single response and returns it without
 * throwing.
 */
using Dapper.Contrib.Extensions;
using System;
using BL4S = PantheonApi.Common;

namespace PantheonApi.Data.DbModels.Pantheon
{
	[Table("tHE_MoveCash")]
	public class tHE_MoveCash_Db
	{
		public string acKey { get; set; }
		public int anNo { get; set; }
		public string acPayMethod { get; set; }
		/// <summary>
		/// Both amounts are nullable and unchecked by Validate, so a row with no amount still
		/// passes.
		/// </summary>
		public decimal? anAmount { get; set; }
		public string acCurrency { get; set; }
		public decimal? anAmountCurr { get; set; }
		public string acName { get; set; }
		public DateTime? adTimeChg { get; set; }
		public DateTime? adTimeIns { get; set; }
		public int? anUserChg { get; set; }
		public int? anUserIns { get; set; }
		public int anQId { get; set; }
	}

	public static class tHE_MoveCash_Db_Validator
	{
		/// <summary>
		/// Checks run in a fixed order and never return early, so a row with a blank key and anNo 0
		/// gets both errors.
		/// </summary>
		public static BL4S.ValidationResponse Validate(this tHE_MoveCash_Db invoicePayment)
		{
			var response = new BL4S.ValidationResponse();

			if (string.IsNullOrWhiteSpace(invoicePayment.acKey))
			{
				response.AddError("acKey is not set.");
			}
			else if (invoicePayment.acKey.Length > 13)
			{
				response.AddError($"acKey length is {invoicePayment.acKey.Length}. Max length is 13.");
			}

			// Zero or negative fails; for example, -2 adds "Invalid invoice payment number: -2".
			if (invoicePayment.anNo < 1)
			{
				response.AddError(string.Format("Invalid invoice payment number: {0}", invoicePayment.anNo));
			}

			if (!string.IsNullOrWhiteSpace(invoicePayment.acPayMethod) && invoicePayment.acPayMethod.Length > 3)
			{
				response.AddError($"acPayMethod length is {invoicePayment.acPayMethod.Length}. Max length is 3.");
			}

			if (!string.IsNullOrWhiteSpace(invoicePayment.acCurrency) && invoicePayment.acCurrency.Length > 3)
			{
				response.AddError($"acCurrency length is {invoicePayment.acCurrency.Length}. Max length is 3.");
			}

			if (!string.IsNullOrWhiteSpace(invoicePayment.acName) && invoicePayment.acName.Length > 50)
			{
				response.AddError($"acName length is {invoicePayment.acName.Length}. Max length is 50.");
			}

			return response;
		}
	}
}
