using Dapper.Contrib.Extensions;
using System;

namespace PantheonApi.Data.DbModels.RC
{
    [Table("tRA_SetPayMet")]
    public class tRA_SetPayMet
    {
        public int payment_type_id { get; set; }
        public string payment_type_uid { get; set; }
        public int site_id { get; set; }
        public string payment_method { get; set; }
        public string name { get; set; }
        public float discount_factor { get; set; }
        public int? picture_id { get; set; }
        public DateTime version_uts { get; set; }
        public string code { get; set; }
        public DateTime system_version_uts { get; set; }
        public int PantheonId { get; set; }
    }
}
