/*
 * Plain data class for one cycle: a string acId, an integer anDeviceId, four offset timestamps,
 * and string acStatus and acData.
 */
using System;
namespace PantheonApi.Data.DbModels.Pantheon
{
   public class tPA_SyncCycle
    {
        public String acId { get; set; }
        public int anDeviceId { get; set; }
        public DateTimeOffset adStarted { get; set; }
        /// <summary>
        /// adEnded is the only nullable timestamp, so it can be empty while the other three always
        /// hold a value.
        /// </summary>
        public DateTimeOffset? adEnded { get; set; }
        public DateTimeOffset adFromParameter { get; set; }
        public DateTimeOffset adToParameter { get; set; }
        public String acStatus { get; set; }
        public String acData { get; set; }
    }
}
