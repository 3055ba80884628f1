/*
 * Holds one item-level record of text, quantity, price and amount fields, plus an extension method
 * that checks its text fields before use. Validate builds a fresh ValidationResponse and runs
 * every check without stopping at the first failure, then returns all collected errors. The
 * tHE_Move_Db validator calls it for each entry in its Items list and merges the results. Only
 * acKey is required and only anNo is range-checked; the other checked strings are optional and
 * limited in length alone.
 */
using PantheonApi.Common;
using System;

namespace PantheonApi.Data.DbModels.Pantheon
{
    /// <summary>
    /// No constructor logic, so every string starts as null, every number as 0 and anQtyConverted
    /// as null until a caller sets them.
    /// </summary>
    public class tHE_MoveItem_Db
    {
        public string acKey { get; set; }
        public int anNo { get; set; }
        public string acIdent { get; set; }
        public string acName { get; set; }
        /// <summary>
        /// anQty, anQtyTemp and anPackQty are decimal while most price and rebate fields are float;
        /// C# has no implicit conversion between float and decimal, so arithmetic mixing them needs
        /// an explicit cast.
        /// </summary>
        public decimal anQty { get; set; }
        public decimal anQtyTemp { get; set; }
        /// <summary>
        /// Nullable, unlike the other quantities, so null and 0 are distinct states here.
        /// </summary>
        public decimal? anQtyConverted { get; set; }
        public string acUM { get; set; }
        public float anPrice { get; set; }
        public float anRebate { get; set; }
        public float anRebate1 { get; set; }
        public string acVATCode { get; set; }
        public float anVAT { get; set; }
        public float anRTPrice { get; set; }
        public float anSalePrice { get; set; }
        public string acVATCodeTR { get; set; }
        public float anVATIn { get; set; }
        public float anInRTPrice { get; set; }
        public float anInSalePrice { get; set; }
        public decimal anRetailPrice { get; set; }
        public decimal anPVForPay { get; set; }
        public decimal anPVOCForPay { get; set; }
        public decimal anPVDiscount { get; set; }
        public decimal anPVOCDiscount { get; set; }
        public decimal anPVVATBase { get; set; }
        public decimal anPVOCVAT { get; set; }
        public float anRebate2 { get; set; }
        public float anRebate3 { get; set; }
        public float anStockPrice { get; set; }
        public float anPriceCurrency { get; set; }
        public int anLnkNo { get; set; }
        public float anTransport { get; set; }
        public float anDuty { get; set; }
        public float anDirectCost { get; set; }
        public float anIncTax { get; set; }
        public float anRTPriceP { get; set; }
        public float anWSPriceP { get; set; }
        public float anWSPrice { get; set; }
        public float anWSPrice2P { get; set; }
        public float anWSPrice2 { get; set; }
        public decimal anPackQty { get; set; }
        public int anWarrenty { get; set; }
        public float anExcise { get; set; }
        public float anExciseP { get; set; }
        public float anFixPriceDiff { get; set; }
        public int anVType { get; set; }
        public float anDimVolume { get; set; }
        public float anDimWeight { get; set; }
        public float anDimWeightBrutto { get; set; }
        public float anInWSPrice2P { get; set; }
        public float anInWSPrice2 { get; set; }
        public float anInWSPriceP { get; set; }
        public float anInWSPrice { get; set; }
        public float anInRTPriceP { get; set; }
        public float anPurExciseE { get; set; }
        public float anPurExciseA { get; set; }
        public float anPurExciseT { get; set; }
        public float anBeatShare { get; set; }
        public decimal anPVVAT { get; set; }
        public decimal anPVExcise { get; set; }
        public decimal anPVValue { get; set; }
        public decimal anPVOCExcise { get; set; }
        public decimal anPVOCVATBase { get; set; }
        public decimal anPVOCValue { get; set; }
        public decimal anPVOCTransport { get; set; }
        public decimal anPVOCDuty { get; set; }
        public decimal anPVOCIncVAT { get; set; }
        public decimal anPVOCDirectCost { get; set; }
        public decimal anPVOCBeatShare { get; set; }
        public decimal anPVOCNonBeatShare { get; set; }
        public decimal anPVOCFixPriceDiff { get; set; }
        public decimal anPVOCStockValue { get; set; }
        public decimal anPVOCSuppExcise { get; set; }
        public decimal anPVOCSuppExciseIncSV { get; set; }
        public decimal anPVOCIncVATWoExc { get; set; }
        public decimal anPVOCVATBaseWoExc { get; set; }
        public decimal anPVOCForPayWoExc { get; set; }
        public decimal anPVOCSuppExciseIncVB { get; set; }
        public decimal anPVOCSuppExciseNonIncVB { get; set; }
        public decimal anPVOCBeatShareWoExc { get; set; }
        public decimal anPVOCNonBeatShareWoExc { get; set; }
        public decimal anUMToUM3 { get; set; }
        public string acDept { get; set; }
    }

    public static class tHE_MoveItem_Db_Validator
    {
        /// <summary>
        /// Extension method called as item.Validate(); a null item throws NullReferenceException at
        /// the first property read, since nothing guards against it.
        /// </summary>
        public static ValidationResponse Validate(this tHE_MoveItem_Db moveItem)
        {
            ValidationResponse r = new ValidationResponse();

            // acKey is the only required string: null, empty or whitespace gives "not set",
            // otherwise more than 13 characters fails, e.g. a 14-character key gives "acKey length
            // is 14. Max length is 13."
            if (String.IsNullOrWhiteSpace(moveItem.acKey))
            {
                r.AddError("acKey is not set.");
            }
            else if (moveItem.acKey.Length > 13)
            {
                r.AddError($"acKey length is {moveItem.acKey.Length}. Max length is 13.");
            }

            // anNo must be 1 or more, so the default 0 of an unset property is rejected.
            if(moveItem.anNo < 1)
            {
                r.AddError($"Invalid invoice payment number: {moveItem.anNo}");
            }

            // Optional strings skip the length check when null, empty or whitespace-only, so even
            // a 20-space acIdent passes; a non-blank value is measured with its surrounding spaces
            // included.
            if(!String.IsNullOrWhiteSpace(moveItem.acIdent) && moveItem.acIdent.Length > 16)
            {
                r.AddError($"acIdent length is {moveItem.acIdent.Length}. Max length is 16.");
            }

            if (!String.IsNullOrWhiteSpace(moveItem.acName) && moveItem.acName.Length > 80)
            {
                r.AddError($"acName length is {moveItem.acName.Length}. Max length is 80.");
            }

            if (!String.IsNullOrWhiteSpace(moveItem.acUM) && moveItem.acUM.Length > 3)
            {
                r.AddError($"acUM length is {moveItem.acUM.Length}. Max length is 3.");
            }

            if (!String.IsNullOrWhiteSpace(moveItem.acVATCode) && moveItem.acVATCode.Length > 2)
            {
                r.AddError($"acVATCode length is {moveItem.acVATCode.Length}. Max length is 2.");
            }

            if (!String.IsNullOrWhiteSpace(moveItem.acVATCodeTR) && moveItem.acVATCodeTR.Length > 2)
            {
                r.AddError($"acVATCodeTR length is {moveItem.acVATCodeTR.Length}. Max length is 2.");
            }

            // Error texts carry no item position, so when several items are merged the text alone
            // cannot show which item failed.
            return r;
        }
    }
}
