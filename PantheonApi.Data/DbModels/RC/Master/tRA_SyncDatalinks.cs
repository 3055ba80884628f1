/*
 * Maps tRA_SyncDatalinks, which stores for each site a database data source, catalog, user and
 * password together with build and revision numbers and a creation time.
 */
using Dapper.Contrib.Extensions;
using System;

namespace PantheonApi.Data.DbModels.RC.Master
{
    [Table("tRA_SyncDatalinks")]
    public class tRA_SyncDatalinks
    {
        public int id { get; set; }
        public int site_id { get; set; }
        public int build { get; set; }
        public int revision { get; set; }
        public string data_source { get; set; }
        public string initial_catalog { get; set; }
        public string db_user_id { get; set; }
        public string db_password { get; set; }
        public DateTime created { get; set; }
    }
}
