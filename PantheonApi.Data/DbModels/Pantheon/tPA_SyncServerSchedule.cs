/*
 * Plain data class for a server schedule with nullable start and next times; unlike in
 * tPA_SyncSchedule, anTimePeriod here cannot be null.
 */
using System;
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_SyncServerSchedule
    {
        public int anQId { get; set; }
        public int anScheduleId { get; set; }
        public string acDocType { get; set; }
        public DateTime? adSyncStartTime { get; set; }
        public DateTime? adNextSyncTime { get; set; }
        public int anTimePeriod { get; set; }
    }
}
