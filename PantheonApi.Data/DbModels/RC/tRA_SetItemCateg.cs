using Dapper.Contrib.Extensions;
using System;

namespace PantheonApi.Data.DbModels.RC
{
    [Table("tRA_SetItemCateg")]
    public class tRA_SetItemCateg
    {
        public int product_category_id { get; set; }
        public string product_category_uid { get; set; }
        public int? product_group_id { get; set; }
        public int site_id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public DateTime version_uts { get; set; }
        public DateTime system_version_uts { get; set; }
        public int PantheonId { get; set; }
    }
}
