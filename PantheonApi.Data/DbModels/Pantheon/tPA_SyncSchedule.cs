/*
 * Plain data class for a schedule with a name, a sequence number, two flags, and a start time and
 * period that may both be null.
 */
using System;
namespace PantheonApi.Data.DbModels.Pantheon
{
   public class tPA_SyncSchedule
    {
        public int anQId { get; set; }
        public string acName { get; set; }
        public int anSequence { get; set; }
        public bool abActive { get; set; }
        public bool abIsDefault { get; set; }
        public DateTime? adSyncStartTime { get; set; }
        public int? anTimePeriod { get; set; }

    }
}
