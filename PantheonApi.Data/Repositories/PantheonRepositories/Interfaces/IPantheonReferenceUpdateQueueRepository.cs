/*
 * Queues reference updates: entries are inserted one at a time, then read and deleted in batches
 * selected by table name and ReferenceType. The batch delete returns an int. A public helper
 * builds the batch delete query text for a given batch size.
 */
using PantheonApi.Data.DbModels.Pantheon;
using PantheonSync.Common.Enumerations;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.PantheonRepositories.Interfaces
{
    public interface IPantheonReferenceUpdateQueueRepository
    {
        Task<int> DeleteBatchOfReferenceUpdates(string tableName, ReferenceType referenceType);
        Task<IEnumerable<tPA_SyncReferenceUpdateQueue>> GetNextBatchOfReferenceUpdates(string tableName, ReferenceType referenceType);
        Task InsertReferenceUpdateQueue(tPA_SyncReferenceUpdateQueue queueEntry);
        string _generateDeleteItemsBatchQueryString(int batchSize);
    }
}
