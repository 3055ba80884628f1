/*
 * Maps a row of tRA_SyncCycle recording one sync run for a site: start and end times, a success
 * flag and a status message.
 */
using Dapper.Contrib.Extensions;
using System;

namespace PantheonApi.Data.DbModels.RC.Master
{
    [Table("tRA_SyncCycle")]
    public class tRA_SyncCycle
    {
        /// <summary>
        /// Dapper.Contrib treats a property named id as the key by convention and leaves it out of
        /// inserts.
        /// </summary>
        public int id { get; set; }
        public int site_id { get; set; }
        public DateTime started { get; set; }
        public DateTime ended { get; set; }
        public bool is_success { get; set; }
        public string status_message { get; set; }
        public DateTime created { get; set; }
    }
}
