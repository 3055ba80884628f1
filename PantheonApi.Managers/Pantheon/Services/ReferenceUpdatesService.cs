/*
 * Reconciles queued reference updates for one table between a local and a remote data store, in
 * both directions. The public entry splits the column list and runs the private pass twice, first
 * with local as source and remote as destination, then with the roles swapped, and merges the two
 * results. Each pass reads a batch of queued key entries, turns their JSON keys into typed
 * primary-key values and splits them by recorded direction. It then loads the matching rows from
 * each side and writes them into the opposite side. Update failures are logged and swallowed, so a
 * pass returns whatever counts it reached.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using PantheonApi.Common;
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Managers.Helpers;
using PantheonApi.Managers.Pantheon.Interfaces;
using PantheonSync.Common.Enumerations;

namespace PantheonApi.Managers.Pantheon.Services
{
    public class ReferenceUpdatesService : IReferenceUpdatesService
    {
        private readonly IPantheonDataRepository _localDataRepository;
        private readonly IPantheonRemoteDataRepository _remoteDataRepository;
        private readonly ISynchronizationReferenceUpdateQueueManager _updateQueueRepository;
        /// <summary>
        /// Supplies LocalDeviceId, which is passed to every update and error log call.
        /// </summary>
        private readonly AppConfig _config;

        public ReferenceUpdatesService(IPantheonDataRepository localDataRepository, IPantheonRemoteDataRepository remoteDataRepository, ISynchronizationReferenceUpdateQueueManager updateQueueRepository, AppConfig config)
        {
            _localDataRepository = localDataRepository;
            _remoteDataRepository = remoteDataRepository;
            _updateQueueRepository = updateQueueRepository;
            _config = config;
        }


        public async Task<TransferResult> SyncReferenceUpdates(string tableName, string transferColumns, PrimaryKeyDefinitionData primaryKeyDefinition, ReferenceType referenceType, bool disableIntegrityTriggers)
        {
            // Empty entries are dropped, so "A,,B," yields A and B; these names limit the columns
            // read from both repositories.
            List<string> transferColumnNames = transferColumns.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();

            const int batchSize = 2000;

            // The local-to-remote pass finishes before the remote-to-local pass starts; both query
            // the queue with the same table name and reference type.
            var localToCentralUpdateResult = await UpdateSourceToDestinationCyclicColumns(tableName,
                transferColumnNames, primaryKeyDefinition, _localDataRepository, _remoteDataRepository, batchSize, referenceType, disableIntegrityTriggers);
            var centralToLocalUpdateResult = await UpdateSourceToDestinationCyclicColumns(tableName,
                transferColumnNames, primaryKeyDefinition, _remoteDataRepository, _localDataRepository, batchSize, referenceType, disableIntegrityTriggers);

            // The merged result combines the counts from both passes.
            return TransferResult.Merge(localToCentralUpdateResult, centralToLocalUpdateResult);
        }


        private async Task<TransferResult> UpdateSourceToDestinationCyclicColumns(string tableName, IEnumerable<string> transferColumns, PrimaryKeyDefinitionData primaryKeyDefinition,
            IPantheonDataRepository sourceRepository, IPantheonDataRepository destinationRepository, int batchSize, ReferenceType referenceType, bool disableIntegrityTriggers)
        {
            IEnumerable<SyncReferenceUpdateQueueData> referenceRows = await _updateQueueRepository.GetNextBatchOfReferenceUpdates(tableName, referenceType);
            var serializer = new JavaScriptSerializer();

            var sourceKeyValues = new List<PrimaryKeyData>();
            var destinationKeyValues = new List<PrimaryKeyData>();


            foreach (SyncReferenceUpdateQueueData row in referenceRows)
            {
                // PrimaryKeyId holds a JSON object of key names to string values, for example
                // {"Id":"42"}.
                var primaryKey = serializer.Deserialize<Dictionary<string, string>>(row.PrimaryKeyId);
                var primaryKeyData = new PrimaryKeyData(
                    primaryKeyDefinition.PrimaryKeyType);

                foreach (KeyValuePair<string, string> keyValue in primaryKey)
                {
                    string keyName = keyValue.Key;
                    string stringValue = keyValue.Value;
                    // Each value is converted to the type the definition declares for its key
                    // name, so with Id declared int, "42" becomes 42. Keys declared as any other
                    // type are not added. A malformed value makes Parse throw, and nothing here
                    // catches it, so the whole sync call fails.
                    if (primaryKeyDefinition.Definition[keyName].Type == typeof(string))
                    {
                        primaryKeyData.AddValue(keyName, stringValue);
                    }
                    else if (primaryKeyDefinition.Definition[keyName].Type == typeof(int))
                    {
                        primaryKeyData.AddValue(keyName, int.Parse(stringValue));
                    }
                    else if (primaryKeyDefinition.Definition[keyName].Type == typeof(System.DateTime))
                    {
                        primaryKeyData.AddValue(keyName, System.DateTime.Parse(stringValue));
                    }
                    else if (primaryKeyDefinition.Definition[keyName].Type == typeof(decimal))
                    {
                        primaryKeyData.AddValue(keyName, decimal.Parse(stringValue));
                    }
                }

                // SourceToDestination means the current value is read from this pass's source
                // repository. Any other direction is read from the destination and written back to
                // the source.
                if (row.TransferDirection == TransferDirection.SourceToDestination)
                {
                    sourceKeyValues.Add(primaryKeyData);
                }
                else
                {
                    destinationKeyValues.Add(primaryKeyData);
                }
            }
            var transferResult = new TransferResult();

            // An empty batch returns a zero-count result before any repository is read.
            if (!referenceRows.Any())
                return transferResult;

            System.Data.DataTable sourceData = await sourceRepository.GetByPrimaryKeyAsync(
                    tableName,
                    sourceKeyValues,
                    transferColumns);
            System.Data.DataTable destinationData =
                await destinationRepository.GetByPrimaryKeyAsync(
                    tableName, destinationKeyValues, transferColumns);

            // Source rows are written into the destination; the write is skipped when none were
            // found.
            if (sourceData.Rows.Count > 0)
            {
                try
                {
                    int rowsChanged = await destinationRepository.UpdateAsync(_config.LocalDeviceId, tableName,
                        primaryKeyDefinition,
                        sourceData,
                        disableIntegrityTriggers);
                    transferResult.NumberOfDestinationRowUpdates += rowsChanged;
                }
                catch (System.Exception e)
                {
                    // Only the exception message is logged. The exception is swallowed so the
                    // reverse write below still runs.
                    SyncHelper.Log("Error", "Error updating data for " + tableName,
                        tableName, _config.LocalDeviceId.ToString(), e.Message, null);
                }

            }

            if (destinationData.Rows.Count > 0)
            {
                try
                {
                    int rowsChanged = await sourceRepository.UpdateAsync(_config.LocalDeviceId, tableName,
                        primaryKeyDefinition,
                        destinationData,
                        disableIntegrityTriggers);
                    // Rows written back to the source are also added to
                    // NumberOfDestinationRowUpdates, so the figure is the total of rows changed on
                    // both sides in this pass.
                    transferResult.NumberOfDestinationRowUpdates += rowsChanged;
                }
                catch (System.Exception e)
                {
                    SyncHelper.Log("Error", "Error updating data for " + tableName,
                        tableName, _config.LocalDeviceId.ToString(), e.Message, null);
                }
            }

            return transferResult;
        }
    }
}
