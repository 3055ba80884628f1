/*
 * Records one sync cycle of a device: a string Id, Started and a nullable Ended, FromParameter and
 * ToParameter bounds as DateTimeOffset, and Status and Data strings.
 */
using System;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class SyncCycleData
    {
        public string Id { get; set; }

        public int DeviceId { get; set; }

        public DateTimeOffset Started { get; set; }

        public DateTimeOffset? Ended { get; set; }

        public DateTimeOffset FromParameter { get; set; }

        public DateTimeOffset ToParameter { get; set; }

        public string Status { get; set; }

        public string Data { get; set; }
    }
}
