/*
 * One entry with an int Id naming a table row by a string primary key, with a TransferDirection, a
 * ReferenceType and a nullable TransferCycleId.
 */
using PantheonSync.Common.Enumerations;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class SyncReferenceUpdateQueueData
    {
        public int Id { get; set; }

        public string TableName { get; set; }

        public string PrimaryKeyId { get; set; }

        public TransferDirection TransferDirection { get; set; }

        public int? TransferCycleId { get; set; }

        public ReferenceType Type { get; set; }
    }
}
