/*
 * Holds one invoice line: invoice id, ref and time, product code and name, quantity and measure,
 * prices with and without tax, the original price, discount and tax factors, a tax group, and
 * Pantheon product, unit and tax codes. Every numeric amount is a float.
 */
using System;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class Rc_tRA_MoveItem
    {
        public int InvoiceId { get; set; }

        public int InvoiceItemId { get; set; }

        public string InvoiceRef { get; set; }

        public DateTime InvoiceUts { get; set; }

        public string ProductCode { get; set; }

        public string ProductName { get; set; }

        public float Quantity { get; set; }

        public string MeasureRef { get; set; }

        public string MeasurePantheonCode { get; set; }

        public float Price { get; set; }

        public float PriceWithTax { get; set; }

        public float OriginalPriceWithTax { get; set; }

        public float DiscountFactor { get; set; }

        public string TaxGroupCode { get; set; }

        public float TotalTaxFactor { get; set; }

        /// <summary>
        /// Pantheon product and unit ids are plain ints, so an unset one reads 0 rather than null.
        /// </summary>
        public int PantheonProductId { get; set; }

        public int PantheonMeasurementUnitId { get; set; }

        public string PantheonProductCode { get; set; }

        public string PantheonMeasurementUnitCode { get; set; }

        public string PantheonTaxCode { get; set; }

        public float PriceFee { get; set; }
    }
}
