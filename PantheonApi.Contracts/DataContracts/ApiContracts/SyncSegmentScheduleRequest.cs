/*
 * Request pairing a DocType and a ScheduleId with a NextSyncTime value.
 */
using System;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class SyncSegmentScheduleRequest
    {
        public string DocType { get; set; }
        public int ScheduleId { get; set; }
        public DateTime NextSyncTime { get; set; }

    }

}
