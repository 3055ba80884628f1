/*
 * Defines asynchronous access to queued reference-update entries: fetching and deleting are both
 * keyed by table name and reference type, and inserting takes a whole entry.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonSync.Common.Enumerations;

namespace PantheonApi.Contracts
{
    public interface IPantheonReferenceUpdateQueueRepository
    {
        Task<IEnumerable<SyncReferenceUpdateQueueData>> GetNextBatchOfReferenceUpdates(string tableName, ReferenceType referenceType);

        /// <summary>
        /// Takes the same two keys as the fetch method; the implementation decides what the
        /// returned integer reports.
        /// </summary>
        Task<int> DeleteBatchOfReferenceUpdates(string tableName, ReferenceType referenceType);

        Task InsertReferenceUpdateQueue(SyncReferenceUpdateQueueData queueEntry);
    }
}
