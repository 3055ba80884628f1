/*
 * Maps a tRA_SyncConceptStatus row holding, for each site and concept, the time of the last
 * successful transfer and an optional initialised flag.
 */
using Dapper.Contrib.Extensions;
using System;

namespace PantheonApi.Data.DbModels.RC.Master
{
    [Table("tRA_SyncConceptStatus")]
    public class tRA_SyncConceptStatus
    {
        public int id { get; set; }
        public int site_id { get; set; }
        public string concept { get; set; }
        public DateTime last_successful_transfer_time { get; set; }
        /// <summary>
        /// Nullable, so a row may carry no initialised value at all.
        /// </summary>
        public bool? is_initialized { get; set; }
    }
}
