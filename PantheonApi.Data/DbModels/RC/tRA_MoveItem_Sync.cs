using System;

namespace PantheonApi.Data.DbModels.RC
{
    public class tRA_MoveItem_Sync
    {
        public int invoice_id { get; set; }
        public int invoice_item_id { get; set; }
        public string invoice_ref { get; set; }
        public DateTime invoice_uts { get; set; }
        public string product_code { get; set; }
        public int RcProductId { get; set; }
        public string product_name { get; set; }
        public float quantity { get; set; }
        public string measure_ref { get; set; }
        public string measure_pantheon_code { get; set; }
        public int RcMeasurementUnitId { get; set; }
        public float price { get; set; }
        public float price_with_tax { get; set; }
        public float original_price_with_tax { get; set; }
        public float original_price_fee { get; set; }
        public float discount_factor { get; set; }
        public int RcTaxGroupId { get; set; }
        public string tax_group_code { get; set; }
        public float total_tax_factor { get; set; }
    }
}
