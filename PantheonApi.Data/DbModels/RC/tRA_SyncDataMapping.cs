/*
 * Maps tRA_SyncDataMapping rows that pair a local id in a named table with a pantheon_id.
 */
using Dapper.Contrib.Extensions;

namespace PantheonApi.Data.DbModels.RC
{
    [Table("tRA_SyncDataMapping")]
    public class tRA_SyncDataMapping
    {
        public int id { get; set; }
        public string table_name { get; set; }
        public int local_id { get; set; }
        public int pantheon_id { get; set; }
    }
}
