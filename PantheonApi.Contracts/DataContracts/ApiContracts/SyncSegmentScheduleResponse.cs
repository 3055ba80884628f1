/*
 * Response listing segment schedules, each with an anQId, name, sequence, active and default
 * flags, acDocType, optional start and next sync times, and an integer anTimePeriod.
 */
using System;
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class SyncSegmentScheduleResponse
    {
        public IEnumerable<SegmentSchedule> SegmentSchedules { get; set; }
        public string Message { get; set; }
        public bool IsOk { get; set; }

    }
    public class SegmentSchedule
    {
        public int anQId { get; set; }
        public string acName { get; set; }
        public int anSequence { get; set; }
        public bool abActive { get; set; }
        public bool abIsDefault { get; set; }
        public string acDocType { get; set; }
        /// <summary>
        /// Nullable, so null means no time is set, whereas NextSyncTime in the request is not
        /// nullable.
        /// </summary>
        public DateTime? adSyncStartTime { get; set; }
        public DateTime? adNextSyncTime { get; set; }
        public int anTimePeriod { get; set; }
    }
}
