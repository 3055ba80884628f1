/*
 * Maps tRA_SetUM unit-of-measure rows with a name, unit, quantity, version stamps and PantheonId;
 * the class is named tRA_SetUm, and the attribute supplies the table name.
 */
using Dapper.Contrib.Extensions;
using System;

namespace PantheonApi.Data.DbModels.RC
{
    [Table("tRA_SetUM")]
    public class tRA_SetUm
    {
        public int measure_id { get; set; }
        public string measure_uid { get; set; }
        public string measure_ref { get; set; }
        public int site_id { get; set; }
        public string name { get; set; }
        public string unit { get; set; }
        public float quantity { get; set; }
        public DateTime version_uts { get; set; }
        public DateTime system_version_uts { get; set; }
        public string code { get; set; }
        public int PantheonId { get; set; }
    }
}
