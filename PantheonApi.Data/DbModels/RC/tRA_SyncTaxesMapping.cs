/*
 * Maps tRA_SyncTaxesMapping rows tying a tax id and tax group id to a Pantheon code.
 */
using Dapper.Contrib.Extensions;

namespace PantheonApi.Data.DbModels.RC
{
    [Table("tRA_SyncTaxesMapping")]
    public class tRA_SyncTaxesMapping
    {
        public int id { get; set; }
        public int tax_id { get; set; }
        public int tax_group_id { get; set; }
        public string pantheon_code { get; set; }
    }
}
