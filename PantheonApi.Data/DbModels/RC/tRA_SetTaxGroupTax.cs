/*
 * Maps tRA_SetTaxGroupTax rows, each pairing one tax group id with one tax id.
 */
using Dapper.Contrib.Extensions;

namespace PantheonApi.Data.DbModels.RC
{
    [Table("tRA_SetTaxGroupTax")]
    public class tRA_SetTaxGroupTax
    {
        public int tax_group_id { get; set; }
        public int tax_id { get; set; }
    }
}
