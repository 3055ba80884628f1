/*
 * Declares a queue of reference updates keyed by table name and ReferenceType, where entries are
 * inserted one at a time, read back in batches and deleted in batches that return an int.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonSync.Common.Enumerations;

namespace PantheonApi.Contracts
{
	public interface ISynchronizationReferenceUpdateQueueManager
	{
		Task<IEnumerable<SyncReferenceUpdateQueueData>> GetNextBatchOfReferenceUpdates(string tableName, ReferenceType referenceType);

		Task<int> DeleteBatchOfReferenceUpdates(string tableName, ReferenceType referenceType);

		Task InsertReferenceUpdateQueue(SyncReferenceUpdateQueueData queueEntry);
	}
}
