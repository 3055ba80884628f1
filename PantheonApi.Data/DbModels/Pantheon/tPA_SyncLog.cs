/*
 * Plain data class for a log row: integer anId and anDeviceId, the cycle id as a string, four text
 * fields, and an adCreated offset timestamp.
 */
using System;
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_SyncLog
    {
        public int anId { get; set; }
        public int anDeviceId { get; set; }
        public string acSyncCycleId { get; set; }
        public string acLogType { get; set; }
        public string acMessage { get; set; }
        public string acData { get; set; }
        public string acExceptionMessage { get; set; }
        public DateTimeOffset adCreated { get; set; }
    }
}
