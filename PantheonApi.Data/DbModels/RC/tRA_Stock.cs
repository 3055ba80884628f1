/*
 * Maps tRA_Stock rows giving a decimal quantity of one product in one warehouse for a site, with a
 * version stamp.
 */
using Dapper.Contrib.Extensions;
using System;

namespace PantheonApi.Data.DbModels.RC
{
    [Table("tRA_Stock")]
    public class tRA_Stock
    {
        public int warehouse_item_id { get; set; }
        public string warehouse_item_uid { get; set; }
        public int site_id { get; set; }
        public int warehouse_id { get; set; }
        public int product_id { get; set; }
        public decimal quantity { get; set; }
        public DateTime version_uts { get; set; }
    }
}
