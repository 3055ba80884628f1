/*
 * Synchronizes one table between a source and a destination repository in three ways: by replaying
 * queued reference updates in both directions, by paging through source rows matched to
 * destination rows by primary key, and by paging through rows matched by anQId through an identity
 * map. Both paged transfers fetch a batch, load the matching destination rows, merge the pair into
 * a MergeResult of eight insert, update, key-change and delete tables plus warnings, and pass it
 * to GetTransferResult, which applies each non-empty table through the CRUD service. One
 * TransferResult is threaded through every batch so counts accumulate, and the source delete count
 * also steers the paging offset.
 */
namespace PantheonApi.Managers.Pantheon.Services
{
    using PantheonApi.Common;
    using PantheonApi.Contracts;
    using PantheonApi.Contracts.DataContracts;
    using PantheonApi.Contracts.DataContracts.Pantheon;
    using PantheonApi.Data;
    using PantheonApi.Data.DbModels.Pantheon;
    using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
    using PantheonApi.Managers.Helpers;
    using PantheonApi.Managers.Pantheon.Interfaces;
    using PantheonApi.Managers.Pantheon.Models;
    using PantheonSync.Common.Enumerations;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Web.Script.Serialization;

    /// <summary>
    /// No field changes after construction; each public method works only on the SourceTransfer
    /// passed in and builds its own result.
    /// </summary>
    public class TransferDataService : ITransferDataService
    {
        /// <summary>
        /// Read only for LocalDeviceId, which the cyclic column updates pass to UpdateAsync and
        /// write into the error log.
        /// </summary>
        private readonly AppConfig _config;
        /// <summary>
        /// Supplies the batch of queued reference updates consumed by
        /// UpdateSourceToDestinationCyclicColumns.
        /// </summary>
        private readonly ISynchronizationReferenceUpdateQueueManager _updateQueueRepository;
        /// <summary>
        /// Provides the anQId pairs between the local and central copies of a table, used only by
        /// the mapped transfer.
        /// </summary>
        private readonly IIdentityMapRepository _identityMapRepository;
        /// <summary>
        /// Applies the non-empty tables of a MergeResult; GetTransferResult decides the order of
        /// its calls.
        /// </summary>
        private readonly ICRUDService _CRUDService;

        public TransferDataService(AppConfig config,
            ISynchronizationReferenceUpdateQueueManager updateQueueRepository,
            IIdentityMapRepository identityMapRepository,
            ICRUDService CRUDService)
        {
            this._config = config;
            _updateQueueRepository = updateQueueRepository;
            _identityMapRepository = identityMapRepository;
            _CRUDService = CRUDService;
        }

        /// <summary>
        /// Replays queued reference updates for one table and reference type without any timestamp
        /// comparison. Each queue item names a row by its serialized key. Items marked
        /// SOURCE_TO_DESTINATION are read from the source and written to the destination, and every
        /// other item is read from the destination and written back to the source. Only the columns
        /// listed in ColumnNames are read and written.
        /// </summary>
        public async Task<TransferResult> UpdateSourceToDestinationCyclicColumns(SourceTransfer sourceTransfer, ReferenceType referenceType)
        {
            var tableName = sourceTransfer.TableName;
            // Both the table name and the reference type are passed to the queue manager; an empty
            // batch leads to the early return below.
            var queueItems = await _updateQueueRepository.GetNextBatchOfReferenceUpdates(tableName, referenceType);

            var sourceKeyValues = new List<PrimaryKeyData>();
            var destinationKeyValues = new List<PrimaryKeyData>();
            foreach (var item in queueItems)
            {
                // Parses the queue item's JSON key into typed values so the repositories can match
                // it against the key columns; see GetPrimaryKeyValue.
                var keyValue = GetPrimaryKeyValue(sourceTransfer, item);
                // Any direction other than SOURCE_TO_DESTINATION, not only the reverse one, lands
                // in the destination list.
                if(item.TransferDirection == TransferDirection.SOURCE_TO_DESTINATION)
                {
                    sourceKeyValues.Add(keyValue);
                }
                else
                {
                    destinationKeyValues.Add(keyValue);
                }
            }

            var result = new TransferResult();

            // Checked after the loop, so with no items both key lists stay empty, no repository is
            // touched, and the returned result keeps its default counts.
            if (!queueItems.Any())
            {
                return result;
            }

            // ColumnNames is a comma separated list; the same list limits both reads, so the two
            // UpdateAsync calls only carry these columns.
            var transferColumnNames = SyncHelper.ConvertStringWithCommaToList(sourceTransfer.ColumnNames);
            // Either key list may be empty, for example when every item points one way; the
            // Rows.Count checks below then skip that direction.
            var sourceData = await sourceTransfer.SourceRepository.GetByPrimaryKeyAsync(tableName, sourceKeyValues, transferColumnNames);
            var destinationData = await sourceTransfer.DestinationRepository.GetByPrimaryKeyAsync(tableName, destinationKeyValues, transferColumnNames);


            // Source rows overwrite the destination unconditionally; the destination-side rows
            // loaded above are not compared with them.
            if (sourceData.Rows.Count > 0)
            {
                var localDeviceId = this._config.LocalDeviceId;
                // Update source to destination regardless of date comparison
                try
                {
                    var destinationRowUpdates = await sourceTransfer.DestinationRepository.UpdateAsync(localDeviceId, tableName, sourceTransfer.PrimaryKeyDefinition, sourceData, sourceTransfer.DisableIntegrityTriggers);
                    result.NumberOfDestinationRowUpdates += destinationRowUpdates;
                }
                catch (Exception ex)
                {
                    // Failures are logged with the table name and device id and then swallowed, so
                    // the other direction still runs and the result counts only updates that
                    // returned.
                    var msg = "Error updating data for " + tableName;
                    SyncHelper.Log(NLog.LogLevel.Error, msg, tableName, localDeviceId.ToString(), ex.Message);
                }

            }

            // Runs independently of the first block; a batch can hold items in both directions,
            // and both sides are updated in the same call.
            if (destinationData.Rows.Count > 0)
            {
                var localDeviceId = this._config.LocalDeviceId;
                // Update destination to source regardless of date comparison
                try
                {
                    // Same UpdateAsync call as above but against the source repository, with the
                    // destination's rows as input.
                    var sourceRowUpdates = await sourceTransfer.SourceRepository.UpdateAsync(localDeviceId, tableName, sourceTransfer.PrimaryKeyDefinition, destinationData, sourceTransfer.DisableIntegrityTriggers);
                    result.NumberOfDestinationRowUpdates += sourceRowUpdates;
                }
                catch (Exception ex)
                {
                    var msg = "Error updating data for " + tableName;
                    SyncHelper.Log(NLog.LogLevel.Error, msg, tableName, localDeviceId.ToString(), ex.Message);
                }

            }

            return result;
        }

        /// <summary>
        /// Copies one table from source to destination in pages of BatchSize rows taken from the
        /// From..To window, ordered by OrderColumnName and compared on DataCompareColumnName. For
        /// each page, source keys are translated to destination keys through the key change and key
        /// maps, and the matching destination rows are loaded. MergeRegularData then decides per
        /// row whether to insert, update, rename keys or delete on either side. Pending key changes
        /// and deletes are applied even when the window holds no rows.
        /// </summary>
        public async Task<TransferResult> TransferRegularSourceToDestination(SourceTransfer sourceTransfer)
        {
            int skip = 0;
            int take = sourceTransfer.BatchSize;
            var selectColumnNamesList = SyncHelper.ConvertStringWithCommaToList(sourceTransfer.ColumnNames);
            // The first page is fetched before the loop so the loop condition can test its row
            // count.
            DataTable sourceData = await sourceTransfer.SourceRepository.GetDataAsync(sourceTransfer.TableName, selectColumnNamesList, sourceTransfer.OrderColumnName, sourceTransfer.DataCompareColumnName, sourceTransfer.From, sourceTransfer.To, skip, take);
            DataTable destinationData = null;

            var transferResult = new TransferResult();

            // Forces one pass when the first page is empty but key deletes or key changes are
            // pending, so MergeRegularData still turns them into destination delete and key update
            // rows; later passes need source rows.
            bool firstRun = true;
            while (sourceData.Rows.Count > 0 || (firstRun && (sourceTransfer.SourcePrimaryKeyDeletes.Count > 0 || sourceTransfer.SourcePkChanges.Count > 0)))
            {
                firstRun = false;
                // Snapshot of the running delete count; the difference after GetTransferResult is
                // the number of source rows this page deleted. With take 100, if the count goes
                // from 5 to 8, skip advances by 97 rather than 100.
                var sourceRowDeletes = transferResult.NumberOfSourceRowDeletes;
                var keyValues = new List<PrimaryKeyData>();
                foreach (DataRow row in sourceData.Rows)
                {
                    // Each source row is mapped to the key the destination is expected to hold,
                    // which differs from the source key when either side renamed it.
                    var primaryKeyValue = GetDestinationPrimaryKeyValue(sourceTransfer, row);
                    keyValues.Add(primaryKeyValue);
                }

                destinationData = await sourceTransfer.DestinationRepository.GetByPrimaryKeyAsync(sourceTransfer.TableName, keyValues);
                // An absent or column-less result is replaced by an empty copy of the source
                // schema, so the key columns, Rows.Find and the timestamp column used in the merge
                // still exist.
                if (destinationData == null || destinationData.Columns.Count == 0)
                {
                    destinationData = sourceData.Clone();
                }

                var sourceColumns = new List<DataColumn>();
                var destinationColumns = new List<DataColumn>();
                // Builds the DataTable primary key for both tables in the order of the key
                // definition; a definition column missing from a table is simply left out of that
                // table's key.
                foreach (var primaryKeyColumn in sourceTransfer.PrimaryKeyDefinition.Definition.Values)
                {
                    foreach (DataColumn column in sourceData.Columns)
                    {
                        if (column.ColumnName == primaryKeyColumn.ColumnName)
                        {
                            sourceColumns.Add(column);
                        }
                    }

                    foreach (DataColumn column in destinationData.Columns)
                    {
                        if (column.ColumnName == primaryKeyColumn.ColumnName)
                        {
                            destinationColumns.Add(column);
                        }
                    }
                }

                // Rows.Find in MergeRegularData searches on these key columns, so they must be set
                // before merging.
                sourceData.PrimaryKey = sourceColumns.ToArray();
                destinationData.PrimaryKey = destinationColumns.ToArray();

                // From and To are turned into local DateTime values because the merge compares
                // them with DateTime values read from the rows.
                var transferData = new RegularData
                {
                    TableName = sourceTransfer.TableName,
                    DateCompareColumnName = sourceTransfer.DataCompareColumnName,
                    PrimaryKeyDefinition = sourceTransfer.PrimaryKeyDefinition,
                    SourceTable = sourceData,
                    DestinationTable = destinationData,
                    SourcePkChanges = sourceTransfer.SourcePkChanges,
                    DestinationPkChanges = sourceTransfer.DestinationPkChanges,
                    SourcePrimaryKeys = sourceTransfer.SourcePrimaryKeys,
                    DestinationPrimaryKeys = sourceTransfer.DestinationPrimaryKeys,
                    SourcePrimaryKeyDeletes = sourceTransfer.SourcePrimaryKeyDeletes,
                    DestinationPrimaryKeyDeletes = sourceTransfer.DestinationPrimaryKeyDeletes,
                    From = sourceTransfer.From.LocalDateTime,
                    To = sourceTransfer.To.LocalDateTime
                };

                // Purely in memory: nothing is written until GetTransferResult applies the tables.
                var mergedData = MergeRegularData(transferData);


                // GetTransferResult hands the same TransferResult to each CRUD call for this page
                // and returns that same object.
                transferResult = await GetTransferResult(mergedData, sourceTransfer, transferResult);

                // the rows deleted from the source have left the window the next page is counted in
                skip += take - (transferResult.NumberOfSourceRowDeletes - sourceRowDeletes);
                // The loop ends when this fetch returns no rows; since firstRun is now false,
                // pending deletes no longer keep it going.
                sourceData = await sourceTransfer.SourceRepository.GetDataAsync(sourceTransfer.TableName, selectColumnNamesList, sourceTransfer.OrderColumnName, sourceTransfer.DataCompareColumnName, sourceTransfer.From, sourceTransfer.To, skip, take);
            }

            return transferResult;
        }

        /// <summary>
        /// Copies one table in pages like TransferRegularSourceToDestination, but reads the source
        /// through the select-query variant and pairs rows by the anQId identity map instead of by
        /// key. loadCentral says which side of the map the source rows belong to. Unlike the
        /// regular transfer, an empty first page ends the call with an empty result even if
        /// primaryKeyChange holds deletes.
        /// </summary>
        public async Task<TransferResult> TransferMappedSourceToDestinationWithSelectQuery(SourceTransfer sourceTransfer, PrimaryKeyChange primaryKeyChange, bool loadCentral, SelectQueryData selectQueryData)
        {
            int skip = 0;
            int take = sourceTransfer.BatchSize;
            var selectColumnNamesList = SyncHelper.ConvertStringWithCommaToList(sourceTransfer.ColumnNames);
            // Fetched before the loop so the while condition can test it; selectQueryData is
            // passed unchanged to every page fetch.
            DataTable sourceData = await sourceTransfer.SourceRepository.GetDataAsync_WithSelectQuery(sourceTransfer.TableName, selectColumnNamesList, sourceTransfer.OrderColumnName, sourceTransfer.DataCompareColumnName, sourceTransfer.From, sourceTransfer.To, skip, take, selectQueryData);
            DataTable destinationData = null;

            var transferResult = new TransferResult();

            while (sourceData.Rows.Count > 0)
            {
                // Same delete-count snapshot as in the regular transfer, used to shrink the next
                // skip.
                var sourceRowDeletes = transferResult.NumberOfSourceRowDeletes;
                // destinationData is null here on every pass; GetMergedData loads its own
                // destination rows and does not hand them back.
                var mergedData = await GetMergedData(sourceData, sourceTransfer, loadCentral, destinationData, primaryKeyChange);
                //Concat to show messages that came from source & destination sync
                foreach (var item in mergedData.TransferWarnings)
                {
                    // A key already present from an earlier page keeps its list and gets the new
                    // entries appended.
                    if (!transferResult.TransferWarnings.ContainsKey(item.Key))
                    {
                        transferResult.TransferWarnings.Add(item.Key, new List<SyncTransferLogData>());
                    }

                    transferResult.TransferWarnings[item.Key].AddRange(item.Value);
                }

                transferResult = await GetTransferResult(mergedData, sourceTransfer, transferResult);

                // the rows deleted from the source have left the window the next page is counted in
                skip += take - (transferResult.NumberOfSourceRowDeletes - sourceRowDeletes);
                sourceData = await sourceTransfer.SourceRepository.GetDataAsync_WithSelectQuery(sourceTransfer.TableName, selectColumnNamesList, sourceTransfer.OrderColumnName, sourceTransfer.DataCompareColumnName, sourceTransfer.From, sourceTransfer.To, skip, take, selectQueryData);
            }

            return transferResult;
        }

        /// <summary>
        /// Pairs a page of source rows with destination rows through the identity map and merges
        /// them. Every source row must carry an integer anQId. Rows with no map entry get no
        /// destination id and become inserts in MergeMappedData. The destinationData parameter is
        /// replaced before it is read.
        /// </summary>
        private async Task<MergeResult> GetMergedData(DataTable sourceData, SourceTransfer sourceTransfer, bool loadCentral, DataTable destinationData, PrimaryKeyChange primaryKeyChange)
        {
            var sourceAnQIds = new List<int>();
            var destinationAnQIdsToLoad = new List<int>();

            foreach (DataRow row in sourceData.Rows)
            {
                // A direct cast, so the column must hold a non-null int or the cast throws.
                var anQId = (int)row["anQId"];
                sourceAnQIds.Add(anQId);
            }

            // loadCentral tells the repository which side of the map the passed ids belong to; the
            // dictionary below is keyed by that same side.
            var identityMapEntries = await _identityMapRepository.GetIdentityMap(sourceTransfer.TableName, sourceAnQIds, loadCentral);

            Dictionary<int, int> sourceIdentityMap;
            if (loadCentral)
            {
                // Source ids are central here, mapped to local ids. Duplicate entries for one id
                // keep the first, so entries (central 10 to local 3) and (central 10 to local 4)
                // give 10 to 3.
                sourceIdentityMap = identityMapEntries.GroupBy(d => d.anCentralAnQId).ToDictionary(grp => grp.Key, grp => grp.First().anLocalAnQId);

            }
            else
            {
                // The reverse case: source ids are local and destination ids are central.
                sourceIdentityMap = identityMapEntries.GroupBy(d => d.anLocalAnQId).ToDictionary(grp => grp.Key, grp => grp.First().anCentralAnQId);
            }

            // Only mapped ids are loaded from the destination; an unmapped source row has no
            // counterpart to read.
            foreach (var sourceAnQId in sourceAnQIds)
            {
                if (sourceIdentityMap.ContainsKey(sourceAnQId))
                {
                    destinationAnQIdsToLoad.Add(sourceIdentityMap[sourceAnQId]);
                }
            }

            destinationData = await sourceTransfer.DestinationRepository.GetByAnQIds(sourceTransfer.TableName, destinationAnQIdsToLoad);
            // Same fallback as the regular transfer: an empty copy of the source schema keeps
            // column lookups working in the merge.
            if (destinationData == null || destinationData.Columns.Count == 0)
            {
                destinationData = sourceData.Clone();
            }

            // Old and new key values are swapped by loadCentral so that Source always means the
            // side being read and Destination the side being written; the delete id sets are the
            // keys of the delete identity maps.
            var transferData = new TransferDataMerge
            {
                TableName = sourceTransfer.TableName,
                DataCompareColumnName = sourceTransfer.DataCompareColumnName,
                PrimaryKeyDefinition = sourceTransfer.PrimaryKeyDefinition,
                From = sourceTransfer.From.LocalDateTime,
                To = sourceTransfer.To.LocalDateTime,
                SourceTable = sourceData,
                DestinationTable = destinationData,
                SourceDeletedAnQIds = primaryKeyChange.SourceToDestinationDeleteIdentityMap.Keys,
                DestinationDeletedAnQIds = primaryKeyChange.DestinationToSourceDeleteIdentityMap.Keys,
                SourceToDestinationIdentityMap = sourceIdentityMap,
                SourceToDestinationChangeIdentityMap = primaryKeyChange.SourceToDestinationChangeIdentityMap,
                DestinationToSourceChangeIdentityMap = primaryKeyChange.DestinationToSourceChangeIdentityMap,
                SourceOldPrimaryKeyValues = loadCentral ? primaryKeyChange.CentralOldPrimaryKeyValues : primaryKeyChange.LocalOldPrimaryKeyValues,
                SourceNewPrimaryKeyValues = loadCentral ? primaryKeyChange.CentralNewPrimaryKeyValues : primaryKeyChange.LocalNewPrimaryKeyValues,
                DestinationOldPrimaryKeyValues = loadCentral ? primaryKeyChange.LocalOldPrimaryKeyValues : primaryKeyChange.CentralOldPrimaryKeyValues,
                DestinationNewPrimaryKeyValues = loadCentral ? primaryKeyChange.LocalNewPrimaryKeyValues : primaryKeyChange.CentralNewPrimaryKeyValues,
            };


            return MergeMappedData(transferData);
        }

        #region Private Functions
        /// <summary>
        /// Turns a queue item's PrimaryKeyId, a JSON object of column name to string, into typed
        /// key values using each column's declared type. For example {"Id":"42","Code":"A1"} with
        /// Id an int and Code a string yields 42 and "A1". Columns of any type other than string,
        /// int, DateTime or decimal are not added. DateTime and decimal values are parsed with the
        /// current culture.
        /// </summary>
        private PrimaryKeyData GetPrimaryKeyValue(SourceTransfer sourceTransfer, SyncReferenceUpdateQueueData queueItem)
        {
            var serializer = new JavaScriptSerializer();
            var primaryKeyIdDict = serializer.Deserialize<Dictionary<string, string>>(queueItem.PrimaryKeyId);

            var primaryKeyDefinition = sourceTransfer.PrimaryKeyDefinition;
            var primaryKeyData = new PrimaryKeyData(primaryKeyDefinition.PrimaryKeyType);
            foreach (var pair in primaryKeyIdDict)
            {
                var key = pair.Key;
                var valueString = pair.Value;
                if (primaryKeyDefinition.Definition[key].Type == typeof(string))
                {
                    primaryKeyData.AddValue(key, valueString);
                }
                else if (primaryKeyDefinition.Definition[key].Type == typeof(int))
                {
                    primaryKeyData.AddValue(key, int.Parse(valueString));
                }
                else if (primaryKeyDefinition.Definition[key].Type == typeof(DateTime))
                {
                    primaryKeyData.AddValue(key, DateTime.Parse(valueString));
                }
                else if (primaryKeyDefinition.Definition[key].Type == typeof(decimal))
                {
                    primaryKeyData.AddValue(key, decimal.Parse(valueString));
                }
            }

            return primaryKeyData;
        }

        /// <summary>
        /// Works out which destination key a source row should be matched against. The row's key is
        /// serialized to JSON with its values sorted by column name. That id is looked up in
        /// SourcePkChanges and the result in SourcePrimaryKeys, then the resulting id in
        /// DestinationPkChanges and that result in DestinationPrimaryKeys. At each step a missing
        /// entry keeps the previous id or key, so with no changes recorded the row's own key is
        /// returned.
        /// </summary>
        private PrimaryKeyData GetDestinationPrimaryKeyValue(SourceTransfer sourceTransfer, DataRow sourceRow)
        {
            var sourceDefinition = sourceTransfer.PrimaryKeyDefinition;
            var sourcePrimaryKeysToLoad = new PrimaryKeyData(sourceDefinition.PrimaryKeyType);
            sourcePrimaryKeysToLoad.SetDefinition(sourceDefinition);

            foreach (var primaryKeyColumn in sourceDefinition.Definition.Values)
            {
                var columnName = primaryKeyColumn.ColumnName;
                sourcePrimaryKeysToLoad.AddValue(columnName, sourceRow[columnName]);
            }

            // Sorting by column name makes the id independent of the definition's order, so equal
            // keys serialize to equal strings.
            var serializedKey = SyncHelper.SerializeToJSON(sourcePrimaryKeysToLoad.Values.OrderBy(v => v.Key).ToList());
            var sourcePkChanges = sourceTransfer.SourcePkChanges;
            var newSourcePrimaryKeyId = sourcePkChanges.ContainsKey(serializedKey) ? sourcePkChanges[serializedKey] : serializedKey;

            var sourcePrimaryKeysMap = sourceTransfer.SourcePrimaryKeys;
            var sourcePrimaryKeysToLoadFinal = sourcePrimaryKeysMap.ContainsKey(newSourcePrimaryKeyId) ? sourcePrimaryKeysMap[newSourcePrimaryKeyId] : sourcePrimaryKeysToLoad;

            var newDestinationPrimaryKeyId = newSourcePrimaryKeyId;
            var sourcePrimaryKeysToLoadFinalDestination = sourcePrimaryKeysToLoadFinal;

            var destinationPkChanges = sourceTransfer.DestinationPkChanges;
            var dNewDestinationPrimaryKeyId = destinationPkChanges.ContainsKey(newDestinationPrimaryKeyId) ? destinationPkChanges[newDestinationPrimaryKeyId] : newDestinationPrimaryKeyId;

            var destinationPrimaryKeysMap = sourceTransfer.DestinationPrimaryKeys;
            // Only this last lookup's value is returned; the key data from SourcePrimaryKeys
            // serves solely as the fallback when DestinationPrimaryKeys has no entry.
            var destinationPrimaryKeysToLoad = destinationPrimaryKeysMap.ContainsKey(dNewDestinationPrimaryKeyId) ? destinationPrimaryKeysMap[dNewDestinationPrimaryKeyId] : sourcePrimaryKeysToLoadFinalDestination;

            return destinationPrimaryKeysToLoad;
        }

        /// <summary>
        /// Merges one page of source rows with the destination rows that share their translated
        /// keys. Before the row loop, every recorded source key change becomes a destination key
        /// update row and every recorded source delete becomes a destination delete row. Each
        /// source row then becomes an insert, a source delete, an update in the direction of the
        /// later timestamp, or key update rows for a side whose key moved, with warnings when both
        /// sides changed after From. Destination rows with no source row in the page are not
        /// visited.
        /// </summary>
        private MergeResult MergeRegularData(RegularData regularData)
        {
            var clonedSource = regularData.SourceTable.Clone();
            var primaryKeyDefinition = regularData.PrimaryKeyDefinition;

            // Schema of old key columns followed by the same columns suffixed _new; both key
            // update tables are cloned from it.
            var pkUpdateData = this.GeneratePrimaryKeyChangesDataTableSchema(primaryKeyDefinition);

            // All eight output tables start empty; the data tables share the source page's schema.
            MergeResult result = GenerateMergeResult(clonedSource, pkUpdateData);

            var pkUpdatesHasOccurred = false;
            var destinationPkUpdatesHasOccurred = false;
            var deleteRowFromSource = false;
            // Declared outside the loop but overwritten for each row, so nothing carries over
            // between rows.
            string newSourcePrimaryKeyId = string.Empty;
            PrimaryKeyData newSourcePrimaryKeys = null;
            string pk1 = string.Empty;
            string pk2 = string.Empty;
            PrimaryKeyData sourcePrimaryKeysToLoad = null;
            string newDestinationPrimaryKeyId = string.Empty;
            PrimaryKeyData destinationPrimaryKeysToLoad = null;

            var serializer = new JavaScriptSerializer();
            var sourcePkChanges = regularData.SourcePkChanges;
            // SourcePkChanges maps a row's current serialized key to its previous one; each entry
            // becomes a destination row whose plain columns hold the old values and whose _new
            // columns hold the new ones.
            foreach (var item in sourcePkChanges)
            {
                var pkRow = result.DestinationPkUpdateData.NewRow();
                // The ids are lists of Key/Value pairs as produced by serializing the sorted key
                // values, for example [{"Key":"Code","Value":"A1"}]; only the Key and Value
                // entries are read.
                var newDataDictionaryList = serializer.Deserialize<List<Dictionary<string, string>>>(item.Key);
                var oldDataDictionaryList = serializer.Deserialize<List<Dictionary<string, string>>>(item.Value);
                foreach (var oldData in oldDataDictionaryList)
                {
                    pkRow[oldData["Key"]] = oldData["Value"];
                }

                foreach (var newData in newDataDictionaryList)
                {
                    pkRow[newData["Key"] + "_new"] = newData["Value"];
                }

                result.DestinationPkUpdateData.Rows.Add(pkRow);
            }

            var sourcePrimaryKeyDeletes = regularData.SourcePrimaryKeyDeletes;
            // Each entry's key data supplies the column values of a destination delete row, so
            // source deletes reach the destination even though the row is no longer in the page.
            foreach (var deleteRow in sourcePrimaryKeyDeletes)
            {
                var destinationDeleteRow = result.DestinationDeleteData.NewRow();
                foreach (var keyValue in deleteRow.Value.Values)
                {
                    destinationDeleteRow[keyValue.Key] = keyValue.Value;
                }
                result.DestinationDeleteData.Rows.Add(destinationDeleteRow);
            }

            foreach (DataRow sourceRow in regularData.SourceTable.Rows)
            {
                // Get previous primary key source value (if exists), if not stick with current source
                // Get previous primary key destination value (if exists), if not stick with current destination
                // Get destination row. if null check if row is in list to be deleted and if not then insert in destination
                sourcePrimaryKeysToLoad = new PrimaryKeyData(primaryKeyDefinition.PrimaryKeyType);
                sourcePrimaryKeysToLoad.SetDefinition(primaryKeyDefinition);

                foreach (var primaryKeyColumn in primaryKeyDefinition.Definition.Values)
                {
                    sourcePrimaryKeysToLoad.AddValue(primaryKeyColumn.ColumnName, sourceRow[primaryKeyColumn.ColumnName]);
                }

                // The sorted Key/Value list is the id used in every map lookup below.
                var serializedKey = serializer.Serialize(sourcePrimaryKeysToLoad.Values.OrderBy(v => v.Key).ToList());
                var sourcePrimaryKeysMap = regularData.SourcePrimaryKeys;
                var destinationPkChanges = regularData.DestinationPkChanges;
                var destinationPrimaryKeysMap = regularData.DestinationPrimaryKeys;

                newSourcePrimaryKeyId = serializedKey;
                // pk1 is the row's previous source key id if it was renamed, otherwise its current
                // id; newSourcePrimaryKeys is the stored key data for that id, falling back to the
                // row's own values.
                pk1 = sourcePkChanges.ContainsKey(newSourcePrimaryKeyId) ? sourcePkChanges[newSourcePrimaryKeyId] : newSourcePrimaryKeyId;
                newSourcePrimaryKeys = sourcePrimaryKeysMap.ContainsKey(pk1) ? sourcePrimaryKeysMap[pk1] : sourcePrimaryKeysToLoad;

                pk2 = pk1;
                // The destination step starts from pk1, so a source rename is followed into
                // DestinationPkChanges before the destination key is chosen.
                newDestinationPrimaryKeyId = destinationPkChanges.ContainsKey(pk2) ? destinationPkChanges[pk2] : pk2;
                destinationPrimaryKeysToLoad = destinationPrimaryKeysMap.ContainsKey(newDestinationPrimaryKeyId) ? destinationPrimaryKeysMap[newDestinationPrimaryKeyId] : newSourcePrimaryKeys;

                // Example: a row renamed from id B to A has newSourcePrimaryKeyId A and pk1 B, so
                // pkUpdatesHasOccurred is true; the destination flag is set the same way when
                // DestinationPkChanges maps B onward.
                pkUpdatesHasOccurred = newSourcePrimaryKeyId != pk1;
                destinationPkUpdatesHasOccurred = newDestinationPrimaryKeyId != pk2;

                // Searches the key columns the caller set on the destination table; a key found in
                // DestinationPrimaryKeys takes precedence over the source key values.
                var destinationRow = regularData.DestinationTable.Rows.Find(destinationPrimaryKeysToLoad.ValuesToObjectArray());

                // True only when the row's current key is listed as deleted and is also the old
                // key of some source key change, that is, a key that another change moved away
                // from.
                deleteRowFromSource = sourcePrimaryKeyDeletes.ContainsKey(newSourcePrimaryKeyId) && sourcePkChanges.Values.Any(value => value == newSourcePrimaryKeyId);

                if (destinationRow == null)
                {
                    // No destination row: if the destination deleted this key, the delete wins and
                    // the source row is deleted too, unless the key is the deleted-and-reused
                    // case, in which case the row is inserted into the destination.
                    if (regularData.DestinationPrimaryKeyDeletes.ContainsKey(newDestinationPrimaryKeyId) && !deleteRowFromSource)
                    {
                        result.SourceDeleteData.ImportRow(sourceRow);
                    }
                    else
                    {
                        result.DestinationInsertData.ImportRow(sourceRow);
                    }
                }
                else
                {
                    // Both rows must hold a non-null DateTime in DateCompareColumnName; equal
                    // timestamps produce no output for this row.
                    var key = regularData.DateCompareColumnName;
                    var sourceTimestampValue = (DateTime)sourceRow[key];
                    var destinationTimestampValue = (DateTime)destinationRow[key];
                    var from = regularData.From;
                    // A side counts as changed when its timestamp is later than From. With From
                    // 10:00, source 10:30 and destination 10:15, the source wins below, and a data
                    // loss warning is recorded because the destination also changed.
                    var isSourceChange = sourceTimestampValue > from;
                    var isDestinationChange = destinationTimestampValue > from;
                    if (sourceTimestampValue != destinationTimestampValue)
                    {
                        if (sourceTimestampValue > destinationTimestampValue)
                        {
                            if (isDestinationChange)
                            {
                                // Warnings are grouped by the row's current source key id, so
                                // several warnings for one row share a list.
                                if (!result.TransferWarnings.ContainsKey(newSourcePrimaryKeyId))
                                {
                                    result.TransferWarnings.Add(newSourcePrimaryKeyId, new List<SyncTransferLogData>());
                                }

                                string btWarningMessage = "Destination row changed in the same sync cycle.";
                                var deleteRowLogData = new SyncTransferLogData()
                                {
                                    Created = DateTime.Now,
                                    Data = newSourcePrimaryKeyId,
                                    Exception = null,
                                    Id = 0,
                                    Message = btWarningMessage,
                                    TableName = regularData.TableName,
                                    LogType = TransferLogType.DATA_LOSS_WARNING.ToString()
                                };

                                result.TransferWarnings[newSourcePrimaryKeyId].Add(deleteRowLogData);
                            }

                            // The source row is sent as a destination update carrying its new key
                            // values; the extra key rows are added only when the destination also
                            // moved the key elsewhere or the key was reused after a delete.
                            if (pkUpdatesHasOccurred)
                            {
                                // Both sides renamed the same row to different ids; the source's
                                // new key is pushed over the destination's, and a key change
                                // warning records both ids.
                                if (destinationPkUpdatesHasOccurred && newSourcePrimaryKeyId != newDestinationPrimaryKeyId)
                                {
                                    var pkRow = result.DestinationPkUpdateData.NewRow();
                                    pkRow = this.PopulatePrimaryKeyChangesDataRow(sourcePrimaryKeysToLoad, destinationPrimaryKeysToLoad, pkRow);
                                    result.DestinationPkUpdateData.Rows.Add(pkRow);

                                    if (!result.TransferWarnings.ContainsKey(newSourcePrimaryKeyId))
                                    {
                                        result.TransferWarnings.Add(newSourcePrimaryKeyId, new List<SyncTransferLogData>());
                                    }

                                    // Built by concatenation; both ids are serialized JSON lists,
                                    // so they are embedded as JSON values.
                                    var warningData = "{\"direction\":\"SOURCE_TO_DESTINATION\",\"newKey\":" + newSourcePrimaryKeyId + "," + "\"rewrittenKey\":" + newDestinationPrimaryKeyId + "}";
                                    var message = "Destination primary key changed in the same sync cycle.";
                                    var pkWarning = new SyncTransferLogData()
                                    {
                                        Created = DateTime.Now,
                                        Data = warningData,
                                        Exception = null,
                                        Id = 0,
                                        Message = message,
                                        TableName = regularData.TableName,
                                        LogType = TransferLogType.PRIMARY_KEY_CHANGE_WARNING.ToString()
                                    };

                                    result.TransferWarnings[newSourcePrimaryKeyId].Add(pkWarning);
                                }

                                if (deleteRowFromSource)
                                {
                                    // Looks up the destination row under the source's current key,
                                    // the one being reused, and queues it for deletion;
                                    // destination deletes run before destination key updates in
                                    // GetTransferResult.
                                    var destinationRowToDelete = regularData.DestinationTable.Rows.Find(sourcePrimaryKeysToLoad.ValuesToObjectArray());
                                    result.DestinationDeleteData.ImportRow(destinationRowToDelete);
                                    var pkRow = result.DestinationPkUpdateData.NewRow();
                                    pkRow = this.PopulatePrimaryKeyChangesDataRow(sourcePrimaryKeysToLoad, destinationPrimaryKeysToLoad, pkRow);
                                    result.DestinationPkUpdateData.Rows.Add(pkRow);
                                }

                                result.DestinationUpdateData.ImportRow(sourceRow);
                            }
                            else if (destinationPkUpdatesHasOccurred)
                            {
                                // Only the destination renamed: the source key is moved to the
                                // destination's key, and the destination update is a copy of the
                                // source row with the key columns replaced by the destination key
                                // so it addresses the renamed row.
                                var sourcePkRow = result.SourcePkUpdateData.NewRow();
                                sourcePkRow = this.PopulatePrimaryKeyChangesDataRow(destinationPrimaryKeysToLoad, sourcePrimaryKeysToLoad, sourcePkRow);
                                result.SourcePkUpdateData.Rows.Add(sourcePkRow);

                                var nextRow = result.DestinationUpdateData.NewRow();
                                foreach (DataColumn column in regularData.SourceTable.Columns)
                                {
                                    var columnName = column.ColumnName;
                                    nextRow[columnName] = sourceRow[columnName];
                                }

                                foreach (var primaryKey in primaryKeyDefinition.Definition.Values)
                                {
                                    var columnName = primaryKey.ColumnName;
                                    nextRow[columnName] = destinationPrimaryKeysToLoad.Values[columnName];
                                }

                                result.DestinationUpdateData.Rows.Add(nextRow);
                            }
                            else
                            {
                                // No key change on either side: the source row replaces the
                                // destination row as is.
                                result.DestinationUpdateData.ImportRow(sourceRow);
                            }
                        }
                        else
                        {
                            // Destination is newer: the mirror of the branch above, warning when
                            // the source also changed after From and sending destination values
                            // back to the source.
                            if (isSourceChange)
                            {
                                if (!result.TransferWarnings.ContainsKey(newSourcePrimaryKeyId))
                                {
                                    result.TransferWarnings.Add(newSourcePrimaryKeyId, new List<SyncTransferLogData>());
                                }

                                string btWarningMessage = "Source row changed in the same sync cycle.";
                                var deleteRowLogData = new SyncTransferLogData()
                                {
                                    Created = DateTime.Now,
                                    Data = newSourcePrimaryKeyId,
                                    Exception = null,
                                    Id = 0,
                                    Message = btWarningMessage,
                                    TableName = regularData.TableName,
                                    LogType = TransferLogType.DATA_LOSS_WARNING.ToString()
                                };

                                result.TransferWarnings[newSourcePrimaryKeyId].Add(deleteRowLogData);
                            }

                            if (destinationPkUpdatesHasOccurred)
                            {
                                // Both sides renamed to different ids and the destination is
                                // newer, so the destination key is pushed onto the source.
                                if (pkUpdatesHasOccurred && newSourcePrimaryKeyId != newDestinationPrimaryKeyId)
                                {
                                    var sourcePkRow = result.SourcePkUpdateData.NewRow();
                                    sourcePkRow = this.PopulatePrimaryKeyChangesDataRow(destinationPrimaryKeysToLoad, sourcePrimaryKeysToLoad, sourcePkRow);
                                    result.SourcePkUpdateData.Rows.Add(sourcePkRow);

                                    if (!result.TransferWarnings.ContainsKey(newDestinationPrimaryKeyId))
                                    {
                                        result.TransferWarnings.Add(newDestinationPrimaryKeyId, new List<SyncTransferLogData>());
                                    }

                                    var warningData = "{\"direction\":\"DESTINATION_TO_SOURCE\",\"newKey\":" + newDestinationPrimaryKeyId + "," + "\"rewrittenKey\":" + newSourcePrimaryKeyId + "}";
                                    var message = "Source primary key changed in the same sync cycle.";
                                    var pkWarning = new SyncTransferLogData
                                    {
                                        Created = DateTime.Now,
                                        Data = warningData,
                                        Exception = null,
                                        Id = 0,
                                        Message = message,
                                        TableName = regularData.TableName,
                                        LogType = TransferLogType.PRIMARY_KEY_CHANGE_WARNING.ToString()
                                    };

                                    result.TransferWarnings[newDestinationPrimaryKeyId].Add(pkWarning);
                                }

                                if (pkUpdatesHasOccurred && deleteRowFromSource)
                                {
                                    // Finds the key the destination held before the reused id and
                                    // deletes that destination row; DestinationPkChanges must hold
                                    // this id and DestinationPrimaryKeys its old id, since both
                                    // are indexed directly.
                                    var oldSourcePkValue = regularData.DestinationPkChanges[newSourcePrimaryKeyId];
                                    var oldSourcePrimaryKeyData = regularData.DestinationPrimaryKeys[oldSourcePkValue];
                                    var destinationRowToDelete = regularData.DestinationTable.Rows.Find(oldSourcePrimaryKeyData.ValuesToObjectArray());
                                    result.DestinationDeleteData.ImportRow(destinationRowToDelete);

                                    if (newSourcePrimaryKeyId != pk1)
                                    {
                                        if (!result.TransferWarnings.ContainsKey(newDestinationPrimaryKeyId))
                                        {
                                            result.TransferWarnings.Add(newDestinationPrimaryKeyId, new List<SyncTransferLogData>());
                                        }

                                        // The warning is stored under the destination id but
                                        // records the deleted-and-reused source id and the id it
                                        // switched from.
                                        var warningData = "{\"direction\":\"SOURCE_TO_DESTINATION\",\"newKey&deletedKey\":" + newSourcePrimaryKeyId + "," + "\"switchedKey\":" + pk1 + "}";
                                        var message = "Delete and switch.";
                                        var btWarning = new SyncTransferLogData()
                                        {
                                            Created = DateTime.Now,
                                            Data = warningData,
                                            Exception = null,
                                            Id = 0,
                                            Message = message,
                                            TableName = regularData.TableName,
                                            LogType = TransferLogType.DELETE_AND_SWITCH_WARNING.ToString()
                                        };

                                        result.TransferWarnings[newDestinationPrimaryKeyId].Add(btWarning);
                                    }
                                }

                                // In this branch the destination row goes back to the source
                                // unchanged.
                                result.SourceUpdateData.ImportRow(destinationRow);
                            }
                            else if (pkUpdatesHasOccurred)
                            {
                                // Only the source renamed: the destination key is moved to the
                                // source key, and the source update is the destination row with
                                // its key columns replaced by the source's current key.
                                var pkRow = result.DestinationPkUpdateData.NewRow();
                                pkRow = this.PopulatePrimaryKeyChangesDataRow(sourcePrimaryKeysToLoad, destinationPrimaryKeysToLoad, pkRow);
                                result.DestinationPkUpdateData.Rows.Add(pkRow);

                                var destinationNextRow = result.SourceUpdateData.NewRow();
                                foreach (DataColumn column in result.SourceUpdateData.Columns)
                                {
                                    var columnName = column.ColumnName;
                                    destinationNextRow[columnName] = destinationRow[columnName];
                                }

                                foreach (var primaryKey in regularData.PrimaryKeyDefinition.Definition.Values)
                                {
                                    var columnName = primaryKey.ColumnName;
                                    destinationNextRow[columnName] = sourcePrimaryKeysToLoad.Values[columnName];
                                }

                                // A reused key also removes the destination row itself.
                                if (deleteRowFromSource)
                                {
                                    result.DestinationDeleteData.ImportRow(destinationRow);
                                }

                                result.SourceUpdateData.Rows.Add(destinationNextRow);
                            }
                            else
                            {
                                // No key change: the destination row replaces the source row as
                                // is.
                                result.SourceUpdateData.ImportRow(destinationRow);
                            }
                        }
                    }
                }
            }

            if (result.SourceInsertData == null)
            {
                result.SourceInsertData = new DataTable();
            }

            if (result.SourceUpdateData == null)
            {
                result.SourceUpdateData = new DataTable();
            }

            if (result.SourcePkUpdateData == null)
            {
                result.SourcePkUpdateData = new DataTable();
            }

            if (result.SourceDeleteData == null)
            {
                result.SourceDeleteData = new DataTable();
            }

            if (result.DestinationInsertData == null)
            {
                result.DestinationInsertData = new DataTable();
            }

            if (result.DestinationUpdateData == null)
            {
                result.DestinationUpdateData = new DataTable();
            }

            if (result.DestinationPkUpdateData == null)
            {
                result.DestinationPkUpdateData = new DataTable();
            }

            if (result.DestinationDeleteData == null)
            {
                result.DestinationDeleteData = new DataTable();
            }

            return result;
        }

        /// <summary>
        /// Merges a page of source rows with destination rows paired by anQId through the identity
        /// map. Unmapped source rows become destination inserts. Mapped rows whose destination row
        /// is gone become source deletes only when the destination id is in the deleted set, and
        /// are otherwise left alone. For paired rows with different timestamps the newer row is
        /// copied over the older one, keeping the target's own anQId, and key changes recorded in
        /// the change identity maps become key update rows.
        /// </summary>
        private MergeResult MergeMappedData(TransferDataMerge transferData)
        {
            var clonedSource = transferData.SourceTable.Clone();
            var pkUpdateData = this.GeneratePrimaryKeyChangesDataTableSchema(transferData.PrimaryKeyDefinition);

            var result = this.GenerateMergeResult(clonedSource, pkUpdateData);

            try
            {
                // Rows.Find on anQId below needs these single-column keys; they replace any key
                // set on the tables earlier.
                transferData.SourceTable.PrimaryKey = new DataColumn[] { transferData.SourceTable.Columns["anQId"] };
                transferData.DestinationTable.PrimaryKey = new DataColumn[] { transferData.DestinationTable.Columns["anQId"] };
            }
            catch (Exception)
            {
            }

            foreach (DataRow sourceRow in transferData.SourceTable.Rows)
            {
                var sourceAnQId = (int)sourceRow["anQId"];
                // -1 stands for no mapping; an id actually mapped to -1 would also be treated as
                // unmapped.
                var destinationAnQId = -1;

                if (transferData.SourceToDestinationIdentityMap.ContainsKey(sourceAnQId))
                {
                    destinationAnQId = transferData.SourceToDestinationIdentityMap[sourceAnQId];
                }

                if (destinationAnQId == -1)
                {
                    result.DestinationInsertData.ImportRow(sourceRow);
                }
                else
                {
                    // Find takes the anQId directly because the key set above has one column.
                    var destinationRow = transferData.DestinationTable.Rows.Find(destinationAnQId);
                    if (destinationRow == null)
                    {
                        // A destination row missing for any other reason yields no output, so the
                        // row is neither re-inserted nor deleted here.
                        if (transferData.DestinationDeletedAnQIds.Contains(destinationAnQId))
                        {
                            result.SourceDeleteAnQIds.Add(sourceAnQId);
                            result.SourceDeleteData.ImportRow(sourceRow);
                        }
                    }
                    else
                    {
                        var key = transferData.DataCompareColumnName;
                        var sourceTimestampValue = (DateTime)sourceRow[key];
                        var destinationTimestampValue = (DateTime)destinationRow[key];
                        if (sourceTimestampValue != destinationTimestampValue)
                        {
                            // These flags come from the change identity maps, not from timestamps:
                            // each says whether that side's anQId appears in its change map.
                            var isSourceChange = transferData.SourceToDestinationChangeIdentityMap.ContainsKey(sourceAnQId);
                            var isDestinationChange = transferData.DestinationToSourceChangeIdentityMap.ContainsKey(destinationAnQId);

                            // Example: destination 10:40 and source 10:20 copy the destination row
                            // into a source update that keeps the source anQId. This direction
                            // always records a data loss warning, while the opposite direction
                            // below warns only when the destination timestamp is after From.
                            if (destinationTimestampValue > sourceTimestampValue)
                            {
                                var nextRow = result.SourceUpdateData.NewRow();
                                foreach (DataColumn column in result.SourceUpdateData.Columns)
                                {
                                    var columnName = column.ColumnName;
                                    if (columnName == "anQId")
                                    {
                                        nextRow[columnName] = sourceAnQId;
                                    }
                                    else
                                    {
                                        nextRow[columnName] = destinationRow[columnName];
                                    }
                                }

                                result.SourceUpdateData.Rows.Add(nextRow);

                                var warningKey = "SOURCE:" + sourceAnQId;
                                if (!result.TransferWarnings.ContainsKey(warningKey))
                                {
                                    result.TransferWarnings.Add(warningKey, new List<SyncTransferLogData>());
                                }

                                var message = "Edit on both ends in the same cycle - source row is updated. Possible data loss.";
                                var deleteRowLogData = new SyncTransferLogData()
                                {
                                    Created = DateTime.Now,
                                    Data = warningKey,
                                    Message = message,
                                    TableName = transferData.TableName,
                                    LogType = TransferLogType.DATA_LOSS_WARNING.ToString()
                                };

                                result.TransferWarnings[warningKey].Add(deleteRowLogData);
                            }
                            else
                            {
                                var nextRow = result.DestinationUpdateData.NewRow();
                                foreach (DataColumn column in result.DestinationUpdateData.Columns)
                                {
                                    var columnName = column.ColumnName;
                                    if (columnName == "anQId")
                                    {
                                        nextRow[columnName] = destinationAnQId;
                                    }
                                    else
                                    {
                                        nextRow[columnName] = sourceRow[columnName];
                                    }
                                }

                                result.DestinationUpdateData.Rows.Add(nextRow);
                                if (destinationTimestampValue > transferData.From)
                                {
                                    var warningKey = "SOURCE:" + sourceAnQId;
                                    if (!result.TransferWarnings.ContainsKey(warningKey))
                                    {
                                        result.TransferWarnings.Add(warningKey, new List<SyncTransferLogData>());
                                    }

                                    var message = "Edit on both ends in the same cycle - destination row is updated. Possible data loss.";
                                    var deleteRowLogData = new SyncTransferLogData()
                                    {
                                        Created = DateTime.Now,
                                        Data = warningKey,
                                        Message = message,
                                        TableName = transferData.TableName,
                                        LogType = TransferLogType.DATA_LOSS_WARNING.ToString()
                                    };

                                    result.TransferWarnings[warningKey].Add(deleteRowLogData);
                                }
                            }

                            // When both sides changed their key, the side with the later timestamp
                            // wins: its new key values go into the other side's key update row,
                            // with the other row's current key as the old values. Equal timestamps
                            // never reach here.
                            if (isSourceChange && isDestinationChange)
                            {
                                if (sourceTimestampValue > destinationTimestampValue)
                                {
                                    var pkRow = result.DestinationPkUpdateData.NewRow();
                                    var destinationPrimaryKeyData = this.GeneratePrimaryKeyDataFromRow(destinationRow, transferData.PrimaryKeyDefinition);
                                    // Indexed directly, so an entry must exist for this anQId.
                                    var newSourcePrimaryKeyValues = transferData.SourceNewPrimaryKeyValues[sourceAnQId];
                                    pkRow = this.PopulatePrimaryKeyChangesDataRow(newSourcePrimaryKeyValues, destinationPrimaryKeyData, pkRow);
                                    result.DestinationPkUpdateData.Rows.Add(pkRow);

                                    var warningKey = "SOURCE:" + sourceAnQId;
                                    if (!result.TransferWarnings.ContainsKey(warningKey))
                                    {
                                        result.TransferWarnings.Add(warningKey, new List<SyncTransferLogData>());
                                    }

                                    var message = "PK Edit on both ends in the same cycle - destination row is updated. Possible data loss.";
                                    var deleteRowLogData = new SyncTransferLogData()
                                    {
                                        Created = DateTime.Now,
                                        Data = warningKey,
                                        Message = message,
                                        TableName = transferData.TableName,
                                        LogType = TransferLogType.PRIMARY_KEY_CHANGE_WARNING.ToString()
                                    };

                                    result.TransferWarnings[warningKey].Add(deleteRowLogData);
                                }
                                else
                                {
                                    var pkRow = result.SourcePkUpdateData.NewRow();
                                    var sourcePrimaryKeyData = this.GeneratePrimaryKeyDataFromRow(sourceRow, transferData.PrimaryKeyDefinition);
                                    var newDestinationPrimaryKeyValues = transferData.DestinationNewPrimaryKeyValues[destinationAnQId];
                                    pkRow = this.PopulatePrimaryKeyChangesDataRow(newDestinationPrimaryKeyValues, sourcePrimaryKeyData, pkRow);
                                    result.SourcePkUpdateData.Rows.Add(pkRow);

                                    var warningKey = "SOURCE:" + sourceAnQId;
                                    if (!result.TransferWarnings.ContainsKey(warningKey))
                                    {
                                        result.TransferWarnings.Add(warningKey, new List<SyncTransferLogData>());
                                    }

                                    var message = "PK Edit on both ends in the same cycle - source row is updated. Possible data loss.";
                                    var deleteRowLogData = new SyncTransferLogData()
                                    {
                                        Created = DateTime.Now,
                                        Data = warningKey,
                                        Message = message,
                                        TableName = transferData.TableName,
                                        LogType = TransferLogType.PRIMARY_KEY_CHANGE_WARNING.ToString()
                                    };

                                    result.TransferWarnings[warningKey].Add(deleteRowLogData);
                                }
                            }
                            else if (isSourceChange)
                            {
                                // Only the source key changed: the destination row is renamed to
                                // the source's new key, whichever row is newer.
                                var pkRow = result.DestinationPkUpdateData.NewRow();
                                var destinationPrimaryKeyData = this.GeneratePrimaryKeyDataFromRow(destinationRow, transferData.PrimaryKeyDefinition);
                                var newSourcePrimaryKeyValues = transferData.SourceNewPrimaryKeyValues[sourceAnQId];
                                pkRow = this.PopulatePrimaryKeyChangesDataRow(newSourcePrimaryKeyValues, destinationPrimaryKeyData, pkRow);
                                result.DestinationPkUpdateData.Rows.Add(pkRow);
                            }
                            else if (isDestinationChange)
                            {
                                // Only the destination key changed: the source row is renamed to
                                // the destination's new key.
                                var pkRow = result.SourcePkUpdateData.NewRow();
                                var sourcePrimaryKeyData = this.GeneratePrimaryKeyDataFromRow(sourceRow, transferData.PrimaryKeyDefinition);
                                var newDestinationPrimaryKeyValues = transferData.DestinationNewPrimaryKeyValues[destinationAnQId];
                                pkRow = this.PopulatePrimaryKeyChangesDataRow(newDestinationPrimaryKeyValues, sourcePrimaryKeyData, pkRow);
                                result.SourcePkUpdateData.Rows.Add(pkRow);
                            }
                        }
                    }
                }
            }


            if (result.SourceInsertData == null)
            {
                result.SourceInsertData = new DataTable();
            }

            if (result.SourceUpdateData == null)
            {
                result.SourceUpdateData = new DataTable();
            }

            if (result.SourcePkUpdateData == null)
            {
                result.SourcePkUpdateData = new DataTable();
            }

            if (result.SourceDeleteData == null)
            {
                result.SourceDeleteData = new DataTable();
            }

            if (result.DestinationInsertData == null)
            {
                result.DestinationInsertData = new DataTable();
            }

            if (result.DestinationUpdateData == null)
            {
                result.DestinationUpdateData = new DataTable();
            }

            if (result.DestinationPkUpdateData == null)
            {
                result.DestinationPkUpdateData = new DataTable();
            }

            if (result.DestinationDeleteData == null)
            {
                result.DestinationDeleteData = new DataTable();
            }

            return result;
        }

        /// <summary>
        /// Each data table is an empty clone of the source page schema and each key table an empty
        /// clone of the key change schema, so rows imported or created later fit; the anQId lists
        /// and the warnings start empty.
        /// </summary>
        private MergeResult GenerateMergeResult(DataTable clonedSource, DataTable pkUpdateData)
        {
            return new MergeResult
            {
                SourceInsertData = clonedSource.Clone(),
                SourceUpdateData = clonedSource.Clone(),
                SourceDeleteData = clonedSource.Clone(),
                SourcePkUpdateData = pkUpdateData.Clone(),
                DestinationInsertData = clonedSource.Clone(),
                DestinationUpdateData = clonedSource.Clone(),
                DestinationDeleteData = clonedSource.Clone(),
                DestinationPkUpdateData = pkUpdateData.Clone(),
                TransferWarnings = new Dictionary<string, List<SyncTransferLogData>>(),
                DestinationDeleteAnQIds = new List<int>(),
                SourceDeleteAnQIds = new List<int>()
            };
        }

        /// <summary>
        /// Builds the key change table: first one column per key column for the old value, then the
        /// same columns with _new appended. For a key of Code (string, length 10) and Id (int), the
        /// columns are Code, Id, Code_new and Id_new, with MaxLength 10 on both Code columns.
        /// Non-string columns get no MaxLength.
        /// </summary>
        private DataTable GeneratePrimaryKeyChangesDataTableSchema(PrimaryKeyDefinitionData primaryKeyDefinition)
        {
            var pkUpdateData = new DataTable();
            var definitionValues = primaryKeyDefinition.Definition.Values;
            foreach (var pk in definitionValues)
            {
                var isString = pk.Type == typeof(string);
                var columnName = pk.ColumnName;
                var type = pk.Type;
                if (isString)
                {
                    var column = new DataColumn(columnName, type) { MaxLength = pk.Length };
                    pkUpdateData.Columns.Add(column);
                }
                else
                {
                    var column = new DataColumn(columnName, type);
                    pkUpdateData.Columns.Add(column);
                }
            }

            foreach (var pk in definitionValues)
            {
                var isString = pk.Type == typeof(string);

                var columnName = pk.ColumnName + "_new";
                var type = pk.Type;
                if (isString)
                {
                    var column = new DataColumn(columnName, type) { MaxLength = pk.Length };
                    pkUpdateData.Columns.Add(column);
                }
                else
                {
                    var column = new DataColumn(columnName, type);
                    pkUpdateData.Columns.Add(column);
                }
            }

            return pkUpdateData;
        }

        /// <summary>
        /// Applies a merged page through the CRUD service. All source tables come first, then all
        /// destination tables, each in the order delete, insert, key update, row update, and only
        /// when the table has rows. Key updates run before row updates because update rows for a
        /// renamed row carry its new key values, which exist only after the rename.
        /// </summary>
        private async Task<TransferResult> GetTransferResult(MergeResult mergedData, SourceTransfer sourceTransfer, TransferResult transferResult)
        {
            if (mergedData.SourceDeleteData.Rows.Count > 0)
            {
                await this._CRUDService.DeleteSourceData(sourceTransfer, transferResult, mergedData);
            }

            if (mergedData.SourceInsertData.Rows.Count > 0)
            {
                await _CRUDService.InsertSourceData(sourceTransfer, transferResult, mergedData);
            }

            if (mergedData.SourcePkUpdateData.Rows.Count > 0)
            {
                await _CRUDService.UpdateSourcePrimaryKeyData(sourceTransfer, transferResult, mergedData);
            }

            if (mergedData.SourceUpdateData.Rows.Count > 0)
            {
                await _CRUDService.UpdateSourceData(sourceTransfer, transferResult, mergedData);
            }

            if (mergedData.DestinationDeleteData.Rows.Count > 0)
            {
                await _CRUDService.DeleteDestinationData(sourceTransfer, transferResult, mergedData);
            }

            if (mergedData.DestinationInsertData.Rows.Count > 0)
            {
                await _CRUDService.InsertDestinationData(sourceTransfer, transferResult, mergedData);
            }

            if (mergedData.DestinationPkUpdateData.Rows.Count > 0)
            {
                await _CRUDService.UpdateDestinationPrimaryKeyData(sourceTransfer, transferResult, mergedData);
            }

            if (mergedData.DestinationUpdateData.Rows.Count > 0)
            {
                await _CRUDService.UpdateDestinationData(sourceTransfer, transferResult, mergedData);
            }

            return transferResult;
        }

        /// <summary>
        /// Copies the definition into a new dictionary and reads each key column from the row in
        /// definition key order; the result serves as the old or new values of a key change row.
        /// </summary>
        private PrimaryKeyData GeneratePrimaryKeyDataFromRow(DataRow row, PrimaryKeyDefinitionData primaryKeyDefinition)
        {
            var primaryKeyData = new PrimaryKeyData(primaryKeyDefinition.PrimaryKeyType);
            primaryKeyData.Definition = primaryKeyDefinition.Definition.ToDictionary(d => d.Key, d => d.Value);
            foreach (var primaryKeyColumn in primaryKeyDefinition.Definition.OrderBy(v => v.Key))
            {
                var columnKey = primaryKeyColumn.Value.ColumnName;
                primaryKeyData.Values.Add(columnKey, row[columnKey]);
            }

            return primaryKeyData;
        }

        /// <summary>
        /// Fills one key change row: for each column in the new key's definition, the _new column
        /// gets the new value and the plain column gets the old one. Both key data objects must
        /// hold a value for every such column, and newPrimaryKeyValues must have its Definition
        /// set. The row passed in is filled and returned, not copied.
        /// </summary>
        private DataRow PopulatePrimaryKeyChangesDataRow(PrimaryKeyData newPrimaryKeyValues, PrimaryKeyData oldPrimaryKeyValues, DataRow destinationRow)
        {
            foreach (var primaryKeyColumn in newPrimaryKeyValues.Definition.Values)
            {
                var columnName = primaryKeyColumn.ColumnName;
                var columnNameNew = columnName + "_new";

                destinationRow[columnNameNew] = newPrimaryKeyValues.Values[columnName];
                destinationRow[columnName] = oldPrimaryKeyValues.Values[columnName];
            }

            return destinationRow;
        }
        #endregion
    }
}
