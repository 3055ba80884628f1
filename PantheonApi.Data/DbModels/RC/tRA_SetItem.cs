using Dapper.Contrib.Extensions;
using System;

namespace PantheonApi.Data.DbModels.RC
{
    [Table("tRA_SetItem")]
    public class tRA_SetItem
    {
        public int product_id { get; set; }
        public string product_uid { get; set; }
        public int site_id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public int measure_id { get; set; }
        public int tax_group_id { get; set; }
        public int product_category_id { get; set; }
        public int? setItemType_id { get; set; }
        public int? picture_id { get; set; }
        public float price { get; set; }
        public float price_fee { get; set; }
        public float price_with_tax { get; set; }
        public float? price_commission { get; set; }
        public decimal? anPrice { get; set; }
        public float? min_stock { get; set; }
        public float default_quantity { get; set; }
        public string upc_code { get; set; }
        public string is_active { get; set; }
        public string is_scale { get; set; }
        public string is_whole { get; set; }
        public string is_composite { get; set; }
        public string is_for_sale { get; set; }
        public string is_track_warehouse { get; set; }
        public DateTime version_uts { get; set; }
        public DateTime system_version_uts { get; set; }
        public int PantheonId { get; set; }
    }
}
