/*
 * Holds a header record with dates, totals, party and stock codes, plus an optional
 * tHE_MoveFiscalisation_Db, a list of tHE_MoveItem_Db lines, a list of tHE_MoveCash_Db payments
 * and a tPA_SetDocType_Db. Validate checks the header's own strings first, then calls Validate on
 * the fiscalisation object and on each item and payment, merging every child response into one
 * ValidationResponse. No check stops the others, so one call reports problems from the whole
 * object graph. DocType is not validated.
 */
using PantheonApi.Common;
using System;
using System.Collections.Generic;

namespace PantheonApi.Data.DbModels.Pantheon
{
    /// <summary>
    /// The child collections start as null; Validate treats null Items or Payments as empty, but
    /// other code iterating them has to check for null itself.
    /// </summary>
    public class tHE_Move_Db
    {
        public string acKey { get; set; }
        public string acDocType { get; set; }
        /// <summary>
        /// All four dates are nullable, so an unset date is null rather than DateTime.MinValue.
        /// </summary>
        public System.Nullable<System.DateTime> adDate { get; set; }
        public string acReceiver { get; set; }
        public string acIssuer { get; set; }
        public string acDept { get; set; }
        public string acReceiverStock { get; set; }
        public string acIssuerStock { get; set; }
        public string acWayOfSale { get; set; }
        public System.Nullable<System.DateTime> adDateInv { get; set; }
        public string acPriceRate { get; set; }
        public int anDaysForPayment { get; set; }
        public System.Nullable<System.DateTime> adDateDue { get; set; }
        public System.Nullable<System.DateTime> adDateVAT { get; set; }
        public decimal anValue { get; set; }
        public decimal anVAT { get; set; }
        public decimal anVATIn { get; set; }
        public decimal anVATBase { get; set; }
        public decimal anDiscount { get; set; }
        public decimal anForPay { get; set; }
        public string acVerifiedPrices { get; set; }
        public decimal anCurrValue { get; set; }
        public decimal anFXRate { get; set; }
        public string acPosted { get; set; }
        public decimal anRoundItem { get; set; }
        public decimal anRoundValue { get; set; }
        public string acFiscSalesBookSetNo { get; set; }
        public string acFiscSalesBookSerNo { get; set; }
        public string acFiscSalesBookDocNo { get; set; }
        public decimal anRebate { get; set; }
        public decimal anTransport { get; set; }
        public decimal anDuty { get; set; }
        /// <summary>
        /// anDirectCost is float while the neighbouring amounts are decimal, so combining it with
        /// them needs an explicit cast.
        /// </summary>
        public float anDirectCost { get; set; }
        public decimal anIncTax { get; set; }
        public int anBnkAcctNo { get; set; }
        public decimal anRoundItemFC { get; set; }
        public decimal anRoundValueOC { get; set; }
        public decimal anRoundPrice { get; set; }
        public Nullable<int> anClerk { get; set; }
        public Nullable<int> anNoteClerk { get; set; }
        public string acCurrency { get; set; }
        public bool IsCancelled { get; set; }
        public tHE_MoveFiscalisation_Db Fiscalisation { get; set; }
        public List<tHE_MoveItem_Db> Items { get; set; }
        public List<tHE_MoveCash_Db> Payments { get; set; }
        public tPA_SetDocType_Db DocType { get; set; }
    }

    public static class tHE_Move_Db_Validator
    {
        /// <summary>
        /// Extension method called as move.Validate(); a null move throws NullReferenceException on
        /// the first read of acKey.
        /// </summary>
        public static ValidationResponse Validate(this tHE_Move_Db move)
        {
            ValidationResponse r = new ValidationResponse();

            // acKey follows the same rule as on the item: required non-blank, at most 13
            // characters.
            if (String.IsNullOrWhiteSpace(move.acKey))
            {
                r.AddError("acKey is not set.");
            }
            else if (move.acKey.Length > 13)
            {
                r.AddError($"acKey length is {move.acKey.Length}. Max length is 13.");
            }

            if (!String.IsNullOrWhiteSpace(move.acDocType) && move.acDocType.Length > 4)
            {
                r.AddError($"acDocType length is {move.acDocType.Length}. Max length is 4.");
            }

            if (!String.IsNullOrWhiteSpace(move.acIssuer) && move.acIssuer.Length > 30)
            {
                r.AddError($"acIssuer length is {move.acIssuer.Length}. Max length is 30.");
            }

            // Several codes here allow one character only, so "AB" fails with "length is 2. Max
            // length is 1." while null, empty or whitespace is accepted.
            if (!String.IsNullOrWhiteSpace(move.acIssuerStock) && move.acIssuerStock.Length > 1)
            {
                r.AddError($"acIssuerStock length is {move.acIssuerStock.Length}. Max length is 1.");
            }

            if (!String.IsNullOrWhiteSpace(move.acPosted) && move.acPosted.Length > 1)
            {
                r.AddError($"acPosted length is {move.acPosted.Length}. Max length is 1.");
            }

            if (!String.IsNullOrWhiteSpace(move.acPriceRate) && move.acPriceRate.Length > 1)
            {
                r.AddError($"acPriceRate length is {move.acPriceRate.Length}. Max length is 1.");
            }

            if (!String.IsNullOrWhiteSpace(move.acReceiver) && move.acReceiver.Length > 30)
            {
                r.AddError($"acReceiver length is {move.acReceiver.Length}. Max length is 30.");
            }

            if (!String.IsNullOrWhiteSpace(move.acReceiverStock) && move.acReceiverStock.Length > 1)
            {
                r.AddError($"acReceiverStock length is {move.acReceiverStock.Length}. Max length is 1.");
            }

            if (!String.IsNullOrWhiteSpace(move.acVerifiedPrices) && move.acVerifiedPrices.Length > 1)
            {
                r.AddError($"acVerifiedPrices length is {move.acVerifiedPrices.Length}. Max length is 1.");
            }

            if (!String.IsNullOrWhiteSpace(move.acWayOfSale) && move.acWayOfSale.Length > 1)
            {
                r.AddError($"acWayOfSale length is {move.acWayOfSale.Length}. Max length is 1.");
            }

            // The three acFiscSalesBook fields are required, but only null counts as unset: an
            // empty or all-space string passes this check and then the length limit too.
            if (move.acFiscSalesBookDocNo == null)
            {
                r.AddError("acFiscSalesBookDocNo is not set.");
            }
            else if (move.acFiscSalesBookDocNo.Length > 10)
            {
                r.AddError($"acFiscSalesBookDocNo length is {move.acFiscSalesBookDocNo.Length}. Max length is 10.");
            }
            if (move.acFiscSalesBookSerNo == null)
            {
                r.AddError("acFiscSalesBookSerNo is not set.");
            }
            else if (move.acFiscSalesBookSerNo.Length > 20)
            {
                r.AddError($"acFiscSalesBookSerNo length is {move.acFiscSalesBookSerNo.Length}. Max length is 20.");
            }
            if (move.acFiscSalesBookSetNo == null)
            {
                r.AddError("acFiscSalesBookSetNo is not set.");
            }
            else if (move.acFiscSalesBookSetNo.Length > 10)
            {
                r.AddError($"acFiscSalesBookSetNo length is {move.acFiscSalesBookSetNo.Length}. Max length is 10.");
            }
            // Fiscalisation is optional; when present its own Validate result is merged in, when
            // null it is skipped without error.
            if (move.Fiscalisation != null)
            {
                r.Merge(move.Fiscalisation.Validate());
            }
            // A null Items is replaced by an empty list so the loop runs zero times instead of
            // throwing; a null entry inside the list still throws when its Validate reads acKey.
            foreach(var i in move.Items ?? new List<tHE_MoveItem_Db>())
            {
                r.Merge(i.Validate());
            }

            // Payments are handled the same way, after all items have been merged.
            foreach (var i in move.Payments ?? new List<tHE_MoveCash_Db>())
            {
                r.Merge(i.Validate());
            }

            // Example: a header with null acFiscSalesBookDocNo and two items with anNo 0 yields
            // "acFiscSalesBookDocNo is not set." from the header and "Invalid invoice payment
            // number: 0" in each item's response, all passed through Merge into r.
            return r;
        }
    }
}
