/*
 * Maps rows of vRA_LastSyncStatus, giving per site its identifiers, build and revision numbers,
 * connection fields for two databases, details of the last sync run, an enabled flag, a sync
 * starting date and API credentials. Mapping it with Dapper.Contrib's Table attribute lets it be
 * read like any table.
 */
using Dapper.Contrib.Extensions;
using System;

namespace PantheonApi.Data.DbModels.RC.Master
{
    [Table("vRA_LastSyncStatus")]
    public class vRA_LastSyncStatus
    {
        public int id { get; set; }
        public int site_id { get; set; }
        public string site_uid { get; set; }
        public int build { get; set; }
        public int revision { get; set; }

        #region Pantheon database connection fields
        public string pantheon_data_source { get; set; }
        public string pantheon_initial_catalog { get; set; }
        public string pantheon_db_user_id { get; set; }
        public string pantheon_db_password { get; set; }
        #endregion Pantheon database connection fields

        #region Region database connection fields
        public string rc_data_source { get; set; }
        public string rc_initial_catalog { get; set; }
        public string rc_db_user_id { get; set; }
        public string rc_db_password { get; set; }
        #endregion Region database connection fields

        #region Last sync data
        /// <summary>
        /// All last-sync fields are nullable, so a site row still maps when these columns come back
        /// NULL.
        /// </summary>
        public int? last_sync_id { get; set; }
        public DateTime? last_sync_started { get; set; }
        public DateTime? last_sync_ended { get; set; }
        public bool? last_sync_is_success { get; set; }
        public string last_sync_status_message { get; set; }
        #endregion Last sync data

        /// <summary>
        /// Unlike the sync fields above, this flag is not nullable and must always have a value.
        /// </summary>
        public bool is_enabled { get; set; }
        public DateTime? sync_starting_date { get; set; }

        #region api credentials
        public string api_username { get; set; }
        public string api_password { get; set; }
        #endregion api credentials
    }
}
