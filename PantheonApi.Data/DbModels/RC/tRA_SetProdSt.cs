using Dapper.Contrib.Extensions;
using System;

namespace PantheonApi.Data.DbModels.RC
{
    [Table("tRA_SetProdSt")]
    public class tRA_SetProdSt
    {
        public int id { get; set; }
        public int site_id { get; set; }
        public int product_id { get; set; }
        public int product_child_id { get; set; }
        public decimal quantity { get; set; }
        public int? measure_id { get; set; }
        public DateTime version_uts { get; set; }
        public DateTime system_version_uts { get; set; }
    }
}
