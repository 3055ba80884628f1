/*
 * Synchronizes one table between a local database and a central (remote) database in one or both
 * directions, pairing rows through identity maps that link a local anQId to a central anQId. The
 * public entry point loads primary key changes once for the window and translates their keys
 * through the stored identity maps. For each direction it then rebuilds the identity map by
 * matching rows with equal primary key values on both sides. After that it pages through source
 * rows, merges each page with the mapped destination rows and writes deletes, inserts, key updates
 * and updates to both sides. The _syncKeyAfterIssue field is set at the start of every public call
 * and read during transfer, so an overlapping call on the same instance would overwrite it.
 */
using System.Data;
using PantheonApi.Common;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using PantheonSync.Common.Enumerations;
using System.Collections.Generic;
using PantheonApi.Data.DbModels.Pantheon;
using System;
using System.Linq;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonApi.Managers.Helpers;
using PantheonApi.Managers.Pantheon.Interfaces;
using PantheonApi.Contracts.DataContracts.Pantheon;

namespace PantheonApi.Managers.Pantheon.Services
{
    /// <summary>
    /// Holds one repository per role. The local and remote data repositories swap between source
    /// and destination depending on direction, while the change tracking and identity map
    /// repositories serve both directions.
    /// </summary>
    public class MappedTableChangesService : IMappedTableChangesService
    {
        /// <summary>
        /// Source when copying local to central and destination when copying central to local; also
        /// queried for key values when the identity map is rebuilt.
        /// </summary>
        private readonly IPantheonDataRepository _localDataRepository;
        /// <summary>
        /// Plays the opposite role to the local repository. It is also handed to the primary key
        /// change loader and, in SetDataMapForTable, cast to IPantheonDataRepository to read key
        /// values.
        /// </summary>
        private readonly IPantheonRemoteDataRepository _remoteDataRepository;
        /// <summary>
        /// Used only to build the primary key change loader in LoadMappedPrimaryKeyDataChanges.
        /// </summary>
        private readonly IPantheonChangeTrackingRepository _changeTrackingRepository;
        /// <summary>
        /// Read for every transferred page and for the primary key change translation; written by
        /// SetDataMapForTable.
        /// </summary>
        private readonly IIdentityMapRepository _identityMapRepository;
        /// <summary>
        /// Supplies the skip list for mapping, the identity map table schema and the schema and
        /// filling of primary key change rows.
        /// </summary>
        private readonly IHelperService _helperService;
        /// <summary>
        /// LocalDeviceId is passed to every write and log call; LocalDocType is passed only to the
        /// remote key value query.
        /// </summary>
        private readonly AppConfig _config;

        /// <summary>
        /// When true, destination inserts are skipped for every table whose name starts with
        /// "tHE_Move". Set per call by SyncMappedTableChangesWithSelectQuery.
        /// </summary>
        private bool _syncKeyAfterIssue;

        /// <summary>
        /// Only stores the injected dependencies. Nothing is loaded until a sync call is made.
        /// </summary>
        public MappedTableChangesService(IPantheonDataRepository localDataRepository, IPantheonRemoteDataRepository remoteDataRepository, IPantheonChangeTrackingRepository changeTrackingRepository,
            IIdentityMapRepository identityMapRepository, IHelperService helperService, AppConfig config)
        {
            _localDataRepository = localDataRepository;
            _remoteDataRepository = remoteDataRepository;
            _changeTrackingRepository = changeTrackingRepository;
            _config = config;
            _identityMapRepository = identityMapRepository;
            _helperService = helperService;
        }

        /// <summary>
        /// Runs one table's sync for the window from..to. Primary key changes are loaded first.
        /// Then each requested direction rebuilds the identity map and transfers rows. In
        /// Bidirectional mode LocalToCentral always runs before CentralToLocal. A direction that is
        /// not run contributes an empty TransferResult to the merged result.
        /// </summary>
        public async Task<TransferResult> SyncMappedTableChangesWithSelectQuery(string cycleId, DateTimeOffset from, DateTimeOffset to, string tableName,
            PrimaryKeyDefinitionData primaryKeyDefinition, string transferColumns, string dateCompareColumnName, string orderColumnName, bool disableIntegrityTriggers,
            SyncDirection syncDirection, SelectQueryData selectQueryData, bool syncKeyAfterIssue)
        {
            // A from date before year 2000 makes the change loader start at to instead, giving it
            // an empty window. For example, from = 0001-01-01 loads only changes at to. The
            // transfer and mapping steps below still use the original from.
            var tempDate = from;
            if (from.Year < 2000)
            {
                tempDate = to;
            }

            // Loaded once, before either direction runs, so both transfers work from the same set
            // of key changes and deletes.
            var primaryKeyChanges = await LoadMappedPrimaryKeyDataChanges(tempDate, to, tableName, primaryKeyDefinition);

            _syncKeyAfterIssue = syncKeyAfterIssue;

            // Empty defaults give Merge two operands even when only one direction runs.
            var localToCentralTransferResult = new TransferResult();
            var centralToLocalTransferResult = new TransferResult();

            if (syncDirection == SyncDirection.LocalToCentral || syncDirection == SyncDirection.Bidirectional)
            {
                // Mapping runs before the transfer so that a row that already exists on both sides
                // with equal primary key values is paired, and then updated rather than inserted
                // again.
                await SetDataMapForTable(from, to, tableName, primaryKeyDefinition);

                //LocalToCentral
                localToCentralTransferResult = await TransferMappedSourceToDestinationWithSelectQuery(tableName, transferColumns, dateCompareColumnName,orderColumnName, primaryKeyDefinition, _localDataRepository, _remoteDataRepository,
                    primaryKeyChanges.LocalToCentralChangeIdentityMap, primaryKeyChanges.LocalToCentralDeleteIdentityMap, primaryKeyChanges.CentralToLocalChangeIdentityMap,
                    primaryKeyChanges.CentralToLocalDeleteIdentityMap, primaryKeyChanges.LocalOldPrimaryKeyValues, primaryKeyChanges.LocalNewPrimaryKeyValues, primaryKeyChanges.LocalDeletedPrimaryKeyValues, primaryKeyChanges.CentralOldPrimaryKeyValues,
                    primaryKeyChanges.CentralNewPrimaryKeyValues, primaryKeyChanges.CentralDeletedPrimaryKeyValues, from, to, 2000, disableIntegrityTriggers, false, selectQueryData, syncDirection);

                // Rebuilding the map after LocalToCentral pairs the rows just inserted into
                // central before the reverse direction reads them.
                if (syncDirection == SyncDirection.Bidirectional)
                {
                    await SetDataMapForTable(from, to, tableName, primaryKeyDefinition); // drillup'li kayıtlar için ikinci kez map tablosunu oluşturuyorum
                }
            }

            if (syncDirection == SyncDirection.CentralToLocal || syncDirection == SyncDirection.Bidirectional)
            {
                // For a CentralToLocal call this is the only mapping before the transfer; in
                // Bidirectional mode it follows the rebuild above.
                await SetDataMapForTable(from, to, tableName, primaryKeyDefinition);

                //CentralToLocal
                centralToLocalTransferResult = await TransferMappedSourceToDestinationWithSelectQuery(tableName, transferColumns, dateCompareColumnName, orderColumnName, primaryKeyDefinition, _remoteDataRepository, _localDataRepository,
                    primaryKeyChanges.CentralToLocalChangeIdentityMap, primaryKeyChanges.CentralToLocalDeleteIdentityMap, primaryKeyChanges.LocalToCentralChangeIdentityMap, primaryKeyChanges.LocalToCentralDeleteIdentityMap,
                    primaryKeyChanges.LocalOldPrimaryKeyValues, primaryKeyChanges.LocalNewPrimaryKeyValues, primaryKeyChanges.LocalDeletedPrimaryKeyValues, primaryKeyChanges.CentralOldPrimaryKeyValues, primaryKeyChanges.CentralNewPrimaryKeyValues,
                    primaryKeyChanges.CentralDeletedPrimaryKeyValues, from, to, 2000, disableIntegrityTriggers, true, selectQueryData, syncDirection);

                // Only for this table, the map is rebuilt once more after rows have been written
                // locally, so those rows are paired before the next cycle.
                if (tableName == "tPX_TouchMenuItem")
                {
                    //drillup kayıtlarının tablosunu yeniden mapliyorum
                    await SetDataMapForTable(from, to, tableName, primaryKeyDefinition);
                }
            }

            // Combines the counts and warnings of both directions into one result.
            var transferResult = TransferResult.Merge(localToCentralTransferResult, centralToLocalTransferResult);
            return transferResult;
        }

        /// <summary>
        /// Gets a table-specific loader from the factory and loads the key changes for the window.
        /// Each of the four identity dictionaries comes keyed by the anQId of the side where the
        /// change happened. The method then replaces each value with the partner anQId stored in
        /// the identity map. Keys with no stored pair keep the value the loader gave them.
        /// </summary>
        private async Task<MappedPrimaryKeyChanges> LoadMappedPrimaryKeyDataChanges(DateTimeOffset from, DateTimeOffset to, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition)
        {
            var primaryKeyDataChanges = await PrimaryKeyChangeLoaderFactory.GetLoader(_changeTrackingRepository, _remoteDataRepository, tableName, from, to, primaryKeyDefinition).LoadPKChanges();

            // Collects local-side ids from both the change map and the delete map; an id present
            // in both appears twice in the lookup list.
            var localAnQIds = new List<int>();
            localAnQIds.AddRange(primaryKeyDataChanges.LocalToCentralChangeIdentityMap.Keys);
            localAnQIds.AddRange(primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.Keys);

            var centralAnQIds = new List<int>();
            centralAnQIds.AddRange(primaryKeyDataChanges.CentralToLocalChangeIdentityMap.Keys);
            centralAnQIds.AddRange(primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.Keys);


            var localToCentralIdentityMap = new List<tPA_SyncIdentityMap>();
            var centralToLocalIdentityMap = new List<tPA_SyncIdentityMap>();

            // The repository is skipped when there are no ids, so an empty change set costs no
            // query.
            if (localAnQIds.Any())
            {
                // The false flag selects the local-keyed lookup, the same one the transfer loop
                // uses when local is the source.
                var identityMaps = await _identityMapRepository.GetIdentityMap(tableName, localAnQIds, false);
                localToCentralIdentityMap.AddRange(identityMaps);
            }

            if (centralAnQIds.Any())
            {
                var identityMaps = await _identityMapRepository.GetIdentityMap(tableName, centralAnQIds, true);
                centralToLocalIdentityMap.AddRange(identityMaps);
            }

            // Rewrites values in place. For example, if the loader gives {15: x} and a stored pair
            // links local 15 to central 902, the entry becomes {15: 902}. A map row can update
            // both the change map and the delete map.
            foreach (var identityMapData in localToCentralIdentityMap)
            {
                if (primaryKeyDataChanges.LocalToCentralChangeIdentityMap.ContainsKey(identityMapData.anLocalAnQId))
                {
                    primaryKeyDataChanges.LocalToCentralChangeIdentityMap[identityMapData.anLocalAnQId] = identityMapData.anCentralAnQId;
                }

                if (primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.ContainsKey(identityMapData.anLocalAnQId))
                {
                    primaryKeyDataChanges.LocalToCentralDeleteIdentityMap[identityMapData.anLocalAnQId] = identityMapData.anCentralAnQId;
                }
            }

            // Mirror of the loop above: keys are central ids and values become the paired local
            // ids.
            foreach (var identityMapData in centralToLocalIdentityMap)
            {
                if (primaryKeyDataChanges.CentralToLocalChangeIdentityMap.ContainsKey(identityMapData.anCentralAnQId))
                {
                    primaryKeyDataChanges.CentralToLocalChangeIdentityMap[identityMapData.anCentralAnQId] = identityMapData.anLocalAnQId;
                }

                if (primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.ContainsKey(identityMapData.anCentralAnQId))
                {
                    primaryKeyDataChanges.CentralToLocalDeleteIdentityMap[identityMapData.anCentralAnQId] = identityMapData.anLocalAnQId;
                }
            }

            return primaryKeyDataChanges;
        }


        /// <summary>
        /// First sends the recorded deletes to the destination. Then it pages through source rows
        /// in the window, batchSize at a time. For each page it loads the mapped destination rows,
        /// merges the page with them, and applies the resulting operation sets. Each write has its
        /// own try/catch, so a failure is logged, leaves its counter unchanged and does not stop
        /// the later steps or pages.
        /// </summary>
        private async Task<TransferResult> TransferMappedSourceToDestinationWithSelectQuery(string tableName, string columnNames, string dateCompareColumnName, string orderColumnName,
            PrimaryKeyDefinitionData primaryKeyDefinition, IPantheonDataRepository sourceRepository, IPantheonDataRepository destinationRepository,
            Dictionary<int, int> sourceToDestinationChangeIdentityMap, Dictionary<int, int> sourceToDestinationDeleteIdentityMap,
            Dictionary<int, int> destinationToSourceChangeIdentityMap, Dictionary<int, int> destinationToSourceDeleteIdentityMap,
            Dictionary<int, PrimaryKeyData> localOldPrimaryKeyValues, Dictionary<int, PrimaryKeyData> localNewPrimaryKeyValues, Dictionary<int, PrimaryKeyData> localDeletedPrimaryKeyValues,
            Dictionary<int, PrimaryKeyData> centralOldPrimaryKeyValues, Dictionary<int, PrimaryKeyData> centralNewPrimaryKeyValues, Dictionary<int, PrimaryKeyData> centralDeletedPrimaryKeyValues,
            DateTimeOffset from, DateTimeOffset to, int batchSize, bool disableIntegrityTriggers, bool loadCentral, SelectQueryData selectQueryData, SyncDirection syncDirection)
        {
            var skip = 0;
            var take = batchSize;
            // Column names are split on commas with empty entries dropped, so "a,,b," gives
            // ["a","b"]. Surrounding spaces are not trimmed.
            var selectColumnNamesList = columnNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // The SyncDirection passed to DeleteQIdsAsync names the side the ids were deleted on.
            // Both blocks are sent to this transfer's destination repository, and in a
            // Bidirectional call both of them run.
            if (syncDirection == SyncDirection.LocalToCentral || syncDirection == SyncDirection.Bidirectional)
            {
                if (localDeletedPrimaryKeyValues.Count() > 0)
                {
                    // Keys 4 and 9 become "4,9".
                    string anQIds = string.Join(",", localDeletedPrimaryKeyValues.Keys.ToArray());
                    await destinationRepository.DeleteQIdsAsync(tableName, SyncDirection.LocalToCentral, anQIds);
                }
            }

            if (syncDirection == SyncDirection.CentralToLocal || syncDirection == SyncDirection.Bidirectional)
            {
                if (centralDeletedPrimaryKeyValues.Count() > 0)
                {
                    string anQIds = string.Join(",", centralDeletedPrimaryKeyValues.Keys.ToArray());
                    await destinationRepository.DeleteQIdsAsync(tableName, SyncDirection.CentralToLocal, anQIds);
                }
            }

            // The first page starts at skip 0. Later pages use the adjusted skip computed at the
            // end of the loop.
            var sourceData = await sourceRepository.GetDataAsync_WithSelectQuery(tableName, selectColumnNamesList, orderColumnName, dateCompareColumnName, from, to, skip, take, selectQueryData);
            DataTable destinationData = null;
            var transferResult = new TransferResult();

            // Stops when a page comes back empty, or earlier through the short-page break below.
            while (sourceData.Rows.Count > 0)
            {
                // A snapshot of the delete counter before this page, used later to learn how many
                // source rows this page removed.
                var sourceRowDeletes = transferResult.NumberOfSourceRowDeletes;
                var sourceAnQIds = new List<int>();
                var destinationAnQIdsToLoad = new List<int>();
                // tPA_SysParam rows are read without an anQId and all use 1, so every row of that
                // table goes through the same identity pair.
                sourceAnQIds.AddRange(sourceData.Rows.OfType<DataRow>().Select(r => (tableName != "tPA_SysParam") ? (int)r["anQId"] : 1));


                // With loadCentral the map is looked up by central id and keyed central→local;
                // otherwise it is keyed local→central. Either way the dictionary goes from source
                // id to destination id. ToDictionary throws if two returned map rows share a
                // source id, which ends this transfer.
                var identityMap = await _identityMapRepository.GetIdentityMap(tableName, sourceAnQIds, loadCentral);
                Dictionary<int, int> sourceIdentityMap;
                if (loadCentral)
                {
                    sourceIdentityMap = identityMap.ToDictionary(e => e.anCentralAnQId, e => e.anLocalAnQId);
                }
                else
                {
                    sourceIdentityMap = identityMap.ToDictionary(e => e.anLocalAnQId, e => e.anCentralAnQId);
                }

                // Source rows with no pair add nothing here; the merge later treats them as new
                // rows for the destination.
                foreach (var sourceAnQId in sourceAnQIds)
                {
                    if (sourceIdentityMap.ContainsKey(sourceAnQId))
                    {
                        destinationAnQIdsToLoad.Add(sourceIdentityMap[sourceAnQId]);
                    }
                }

                destinationData = await destinationRepository.GetByAnQIds(tableName, destinationAnQIdsToLoad, null);
                //Yeni gelen satır destinationda yoksa, destinationa structure ı sourchedan almak için
                if (destinationData == null || destinationData.Columns.Count == 0)
                {
                    // When nothing could be loaded, the empty source schema stands in for the
                    // destination. Mapped rows then find no destination row and are skipped, while
                    // unmapped rows are still queued for insert.
                    destinationData = sourceData.Clone();
                }

                // The delete id lists passed here are the keys of the delete identity maps. Old
                // and new primary key values are picked by loadCentral, so the "source"
                // dictionaries always belong to the side being read. For example, with loadCentral
                // true the source values are the central ones.
                var mergedData = MergeMappedData(tableName, dateCompareColumnName, primaryKeyDefinition, sourceData, destinationData, sourceToDestinationDeleteIdentityMap.Keys,
                    destinationToSourceDeleteIdentityMap.Keys, sourceIdentityMap, sourceToDestinationChangeIdentityMap, destinationToSourceChangeIdentityMap,
                    loadCentral ? centralOldPrimaryKeyValues : localOldPrimaryKeyValues, loadCentral ? centralNewPrimaryKeyValues : localNewPrimaryKeyValues,
                    loadCentral ? localOldPrimaryKeyValues : centralOldPrimaryKeyValues, loadCentral ? localNewPrimaryKeyValues : centralNewPrimaryKeyValues, from.LocalDateTime, to.LocalDateTime, syncDirection);

                // Warnings are gathered across pages by key, so a key that shows up again on a
                // later page adds to the existing list.
                foreach (var transferWarning in mergedData.TransferWarnings)
                {
                    if (!transferResult.TransferWarnings.ContainsKey(transferWarning.Key))
                    {
                        transferResult.TransferWarnings.Add(transferWarning.Key, new List<SyncTransferLogData>());
                    }
                    transferResult.TransferWarnings[transferWarning.Key].AddRange(transferWarning.Value);
                }

                // For each page, source-side writes run first (delete, insert, key update,
                // update), then the destination-side writes in the same order.
                if (mergedData.SourceDeleteData.Rows.Count > 0)
                {
                    try
                    {
                        var sourcePrimaryKeys = new List<PrimaryKeyData>();

                        // Builds one key per row from only the columns named in the primary key
                        // definition; the other columns are ignored.
                        foreach (DataRow dataRow in mergedData.SourceDeleteData.Rows)
                        {
                            var primaryKeyData = new PrimaryKeyData(primaryKeyDefinition.PrimaryKeyType);
                            primaryKeyData.SetDefinition(primaryKeyDefinition);
                            foreach (DataColumn column in mergedData.SourceDeleteData.Columns)
                            {
                                if (primaryKeyDefinition.Definition.ContainsKey(column.ColumnName))
                                {
                                    primaryKeyData.AddValue(column.ColumnName, dataRow[column.ColumnName]);
                                }
                            }
                            sourcePrimaryKeys.Add(primaryKeyData);
                        }

                        // Only the first key is checked; the Count guard above ensures it exists.
                        // A mismatch throws into the catch below, so nothing is deleted for this
                        // page.
                        if (sourcePrimaryKeys.First().Values.Count != primaryKeyDefinition.Definition.Count)
                        {
                            throw new ArgumentException(string.Format("_transferSourceToDestination: Invalid number of primary key columns."));
                        }

                        var affectedRowCount = await sourceRepository.DeleteAsync(tableName, sourcePrimaryKeys);

                        // This count feeds the skip adjustment at the end of the loop.
                        transferResult.NumberOfSourceRowDeletes += affectedRowCount;
                    }
                    catch (System.Exception ex)
                    {
                        SyncHelper.Log("Error", "Error deleting data from " + tableName, tableName, _config.LocalDeviceId.ToString(), ex.Message, null);
                    }
                }


                if (mergedData.SourceInsertData.Rows.Count > 0)
                {
                    try
                    {
                        // Writes use LocalDeviceId, and disableIntegrityTriggers is passed on as
                        // given by the caller.
                        var affectedRowCount = await sourceRepository.InsertAsync(_config.LocalDeviceId, tableName, mergedData.SourceInsertData, disableIntegrityTriggers);
                        transferResult.NumberOfSourceRowInserts += affectedRowCount;
                    }
                    catch (System.Exception ex)
                    {
                        SyncHelper.Log("Error", "Error inserting data into " + tableName, tableName, _config.LocalDeviceId.ToString(), ex.Message, null);
                    }
                }

                if (mergedData.SourcePkUpdateData.Rows.Count > 0)
                {
                    try
                    {
                        // Key changes pass from.LocalDateTime to the repository together with the
                        // old and new key value rows.
                        var affectedRowCount = await sourceRepository.UpdatePrimaryKeysAsync(_config.LocalDeviceId, tableName, primaryKeyDefinition, mergedData.SourcePkUpdateData, from.LocalDateTime);
                        transferResult.NumberOfSourceRowPkUpdates += affectedRowCount;
                    }
                    catch (System.Exception ex)
                    {
                        SyncHelper.Log("Error", "Error updating PK for " + tableName, tableName, _config.LocalDeviceId.ToString(), ex.Message, null);
                    }
                }

                if (mergedData.SourceUpdateData.Rows.Count > 0)
                {
                    try
                    {
                        // Each row carries the source anQId in its anQId column, set by the merge
                        // when a newer destination row overwrites a source row.
                        var affectedRowCount = await sourceRepository.UpdateByAnqidAsync(_config.LocalDeviceId, tableName, primaryKeyDefinition, mergedData.SourceUpdateData, disableIntegrityTriggers);
                        transferResult.NumberOfSourceRowUpdates += affectedRowCount;
                    }
                    catch (System.Exception ex)
                    {
                        SyncHelper.Log("Error", "Error updating data for " + tableName, tableName, _config.LocalDeviceId.ToString(), ex.Message, null);
                    }
                }

                // These rows were imported from the destination table, so their key columns hold
                // the destination's current values.
                if (mergedData.DestinationDeleteData.Rows.Count > 0)
                {
                    try
                    {
                        var destinationPrimaryKeys = new List<PrimaryKeyData>();

                        foreach (DataRow dataRow in mergedData.DestinationDeleteData.Rows)
                        {
                            var primaryKeyData = new PrimaryKeyData(primaryKeyDefinition.PrimaryKeyType);
                            primaryKeyData.SetDefinition(primaryKeyDefinition);

                            foreach (DataColumn column in mergedData.DestinationDeleteData.Columns)
                            {
                                if (primaryKeyDefinition.Definition.ContainsKey(column.ColumnName))
                                {
                                    primaryKeyData.AddValue(column.ColumnName, dataRow[column.ColumnName]);
                                }
                            }
                            destinationPrimaryKeys.Add(primaryKeyData);

                        }

                        if (destinationPrimaryKeys.First().Values.Count != primaryKeyDefinition.Definition.Count)
                        {
                            throw new ArgumentException(string.Format("_transferSourceToDestination: Invalid number of primary key columns."));
                        }

                        var affectedRowCount = await destinationRepository.DeleteAsync(tableName, destinationPrimaryKeys);
                        transferResult.NumberOfDestinationRowDeletes += affectedRowCount;
                    }
                    catch (System.Exception ex)
                    {
                        SyncHelper.Log("Error", "Error deleting data from " + tableName, tableName, _config.LocalDeviceId.ToString(), ex.Message, null);
                    }
                }

                if (mergedData.DestinationInsertData.Rows.Count > 0)
                {
                    //tHE_MoveDetailCombo tablosu için hata aldık bu kayıtları sync işlemine dahil etmek için.
                    //_syncKeyAfterIssue bu flag true olarak gönderildiğinde insert edilmez.
                    if (!(_syncKeyAfterIssue == true && tableName.StartsWith("tHE_Move")))
                    {
                        try
                        {
                            // Unmapped source rows keep their own values, including the source
                            // anQId, when handed to the destination insert.
                            var affectedRowCount = await destinationRepository.InsertAsync(_config.LocalDeviceId, tableName, mergedData.DestinationInsertData, disableIntegrityTriggers);
                            transferResult.NumberOfDestinationRowInserts += affectedRowCount;
                        }
                        catch (System.Exception ex)
                        {
                            SyncHelper.Log("Error", "Error inserting data into " + tableName, tableName, _config.LocalDeviceId.ToString(), ex.Message, null);
                        }
                    }
                }

                if (mergedData.DestinationPkUpdateData.Rows.Count > 0)
                {
                    try
                    {
                        // Destination key changes are written before the ordinary updates that
                        // follow, which match rows by anQId.
                        var affectedRowCount = await destinationRepository.UpdatePrimaryKeysAsync(_config.LocalDeviceId, tableName, primaryKeyDefinition, mergedData.DestinationPkUpdateData, from.LocalDateTime);
                        transferResult.NumberOfDestinationRowPkUpdates += affectedRowCount;
                    }
                    catch (System.Exception ex)
                    {
                        SyncHelper.Log("Error", "Error updating PK for " + tableName, tableName, _config.LocalDeviceId.ToString(), ex.Message, null);
                    }
                }

                if (mergedData.DestinationUpdateData.Rows.Count > 0)
                {
                    try
                    {
                        // Each row carries the destination anQId with all other columns taken from
                        // the newer source row.
                        var affectedRowCount = await destinationRepository.UpdateByAnqidAsync(_config.LocalDeviceId, tableName, primaryKeyDefinition, mergedData.DestinationUpdateData, disableIntegrityTriggers);
                        transferResult.NumberOfDestinationRowUpdates += affectedRowCount;
                    }
                    catch (System.Exception ex)
                    {
                        SyncHelper.Log("Error", "Error updating data for " + tableName, tableName, _config.LocalDeviceId.ToString(), ex.Message, null);
                    }
                }

                // A short page is the last one. For example, 1500 rows with a batch size of 2000
                // ends the loop without another query.
                if (sourceData.Rows.Count < batchSize)
                {
                    break;
                }

                // update take; the rows deleted from the source have left the window the next page is counted in
                skip += take - (transferResult.NumberOfSourceRowDeletes - sourceRowDeletes);

                // fetch next working table data 
                sourceData = await sourceRepository.GetDataAsync_WithSelectQuery(tableName, selectColumnNamesList, orderColumnName, dateCompareColumnName, from, to, skip, take, selectQueryData);
            }

            return transferResult;
        }

        /// <summary>
        /// Loads key values for rows in the window from both sides. For each row it builds a text
        /// key from the primary key values sorted by column name and indexes both result sets by
        /// that key. Every local row whose key matches a remote row then becomes an identity pair,
        /// and the pairs are inserted in one call. Tables on the helper's skip list are left alone
        /// without any logging.
        /// </summary>
        private async Task SetDataMapForTable(DateTimeOffset from, DateTimeOffset to, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition)
        {
            const string keyIdColumnName = "trmap_KeyId";
            var serializer = new JavaScriptSerializer();

            if (_helperService.SkipTables(tableName))
            {
                return;
            }

            PantheonApi.Managers.Helpers.SyncHelper.Log("Trace", "MAPPING: " + tableName + " STARTED", tableName, _config.LocalDeviceId.ToString(), null, null);

            // The special cases below replace the default time and unique columns:
            // tHE_MoveFiscalPrints filters on adTime and tPA_SysParam uses anUserIns as its unique
            // field.
            var timeColumnName = "adTimeIns";    // this is usually creation date, but sometimes we have special time columns
            var cUniqueFieldName = "anQId";

            if (tableName == "tHE_MoveFiscalPrints")
            {
                timeColumnName = "adTime";
            }

            if (tableName == "tPA_SysParam")
            {
                cUniqueFieldName = "anUserIns";
            }


            // The local call passes true and the remote call false, and only the remote query also
            // receives LocalDocType.
            var localPkValues = await _localDataRepository.GetKeyValues(true, tableName, cUniqueFieldName, timeColumnName, primaryKeyDefinition, from, to);
            var remotePkValues = await ((IPantheonDataRepository)_remoteDataRepository).GetKeyValues(false, tableName, cUniqueFieldName, timeColumnName, primaryKeyDefinition, from, to, _config.LocalDocType);


            // A string column is added to the first result table on each side to hold the computed
            // key.
            localPkValues.Tables[0].Columns.Add(keyIdColumnName, typeof(string));
            remotePkValues.Tables[0].Columns.Add(keyIdColumnName, typeof(string));

            foreach (DataRow row in localPkValues.Tables[0].Rows)
            {
                var primaryKeyData = new PrimaryKeyData(primaryKeyDefinition.PrimaryKeyType);
                primaryKeyData.SetDefinition(primaryKeyDefinition);
                foreach (var column in primaryKeyDefinition.Definition.Values)
                {
                    primaryKeyData.AddValue(column.ColumnName, row[column.ColumnName]);
                }

                // Sorting by column name makes the key independent of the order in the definition.
                // Both sides use the same steps, so rows match only when every key value
                // serializes to the same text; values whose types serialize differently will not
                // match.
                var keyId = serializer.Serialize(primaryKeyData.Values.OrderBy(v => v.Key).ToList());

                row[keyIdColumnName] = keyId;
            }

            foreach (DataRow row in remotePkValues.Tables[0].Rows)
            {
                var primaryKeyData = new PrimaryKeyData(primaryKeyDefinition.PrimaryKeyType);
                primaryKeyData.SetDefinition(primaryKeyDefinition);
                foreach (var column in primaryKeyDefinition.Definition.Values)
                {
                    primaryKeyData.AddValue(column.ColumnName, row[column.ColumnName]);
                }

                var keyId = serializer.Serialize(primaryKeyData.Values.OrderBy(v => v.Key).ToList());

                row[keyIdColumnName] = keyId;
            }

            // Making the key the table's primary key lets Rows.Find look it up. If two rows on one
            // side produce the same key, this assignment throws, and nothing here catches it.
            localPkValues.Tables[0].PrimaryKey = new[] { localPkValues.Tables[0].Columns[keyIdColumnName] };
            remotePkValues.Tables[0].PrimaryKey = new[] { remotePkValues.Tables[0].Columns[keyIdColumnName] };

            var identityMapTable = _helperService.CreateIdentityMapTable();
            foreach (DataRow row in localPkValues.Tables[0].Rows)
            {
                var keyId = row[keyIdColumnName];
                // Find returns null when no remote row has this key; such local rows are left
                // unpaired.
                var destinationRow = remotePkValues.Tables[0].Rows.Find(keyId);
                if (destinationRow != null)
                {
                    // Yes, there is an unmapped remote row with the matching primary key
                    // so create an identity map row
                    var identityMapRow = identityMapTable.NewRow();
                    identityMapRow["acTableName"] = tableName;
                    // Unboxing requires exact types: the local anQId must be an int and the remote
                    // one a long, or an InvalidCastException is thrown.
                    identityMapRow["anLocalAnQId"] = (int)row["anQId"];
                    identityMapRow["anCentralAnQId"] = (int)(long)destinationRow["anQId"];
                    identityMapTable.Rows.Add(identityMapRow);
                }
            }
            // The identity map is written only when at least one pair was found; either way a
            // closing trace line is logged.
            if (identityMapTable.Rows.Count > 0)
            {
                PantheonApi.Managers.Helpers.SyncHelper.Log("Trace", "MAPPING: " + tableName + " MAPPING", tableName, _config.LocalDeviceId.ToString(), null, null);
                await _identityMapRepository.InsertIdentityMap(identityMapTable, tableName);

                PantheonApi.Managers.Helpers.SyncHelper.Log("Trace", "MAPPING: " + tableName + " FINISHED", tableName, _config.LocalDeviceId.ToString(), null, null);
            }
            else
            {
                PantheonApi.Managers.Helpers.SyncHelper.Log("Trace", "MAPPING: " + tableName + " NO CHANGE, FINISHED", tableName, _config.LocalDeviceId.ToString(), null, null);
            }
        }

        /// <summary>
        /// Sorts each source row into an action. An unpaired row is inserted at the destination. A
        /// paired row whose id is in the source delete set has its destination row deleted.
        /// Otherwise the timestamps are compared, the newer side overwrites the other with a full
        /// row, and key change rows are added when the change maps flag either side. Destination
        /// rows with no source row on this page are not looked at.
        /// </summary>
        private MergeResult MergeMappedData(string tableName, string dateCompareColumnName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable sourceTable, DataTable destinationTable,
            IEnumerable<int> sourceDeletedAnQIds, IEnumerable<int> destinationDeletedAnQIds,
            Dictionary<int, int> sourceToDestinationIdentityMap, Dictionary<int, int> sourceToDestinationIdMapPrimaryKeyChanges, Dictionary<int, int> destinationToSourceIdMapPrimaryKeyChanges,
            Dictionary<int, PrimaryKeyData> sourceOldPrimaryKeyValues, Dictionary<int, PrimaryKeyData> sourceNewPrimaryKeyValues,
            Dictionary<int, PrimaryKeyData> destinationOldPrimaryKeyValues, Dictionary<int, PrimaryKeyData> destinationNewPrimaryKeyValues,
            DateTime from, DateTime to, SyncDirection syncDirection)
        {
            var mergeResult = new MergeResult();

            //combine source table schema (which easy entry we get from row['status']) 
            mergeResult.SourceInsertData = sourceTable.Clone();
            // Every row table, destination ones included, copies the source schema, so imported
            // destination rows keep only the columns both tables share. The key change tables use
            // a schema built from the key definition.
            mergeResult.SourceUpdateData = sourceTable.Clone();
            mergeResult.SourceDeleteData = sourceTable.Clone();
            mergeResult.SourcePkUpdateData = _helperService.GeneratePrimaryKeyChangesDataTableSchema(primaryKeyDefinition);

            mergeResult.DestinationInsertData = sourceTable.Clone();
            mergeResult.DestinationUpdateData = sourceTable.Clone();
            mergeResult.DestinationDeleteData = sourceTable.Clone();
            mergeResult.DestinationPkUpdateData = _helperService.GeneratePrimaryKeyChangesDataTableSchema(primaryKeyDefinition);

            mergeResult.DestinationDeleteAnQIds = new List<int>();
            mergeResult.SourceDeleteAnQIds = new List<int>();

            mergeResult.TransferWarnings = new Dictionary<string, List<SyncTransferLogData>>();

            bool sourceRowHasPKUpdate = false;
            bool destinationRowHasPKUpdate = false;

            // Gives both tables anQId as their key so Rows.Find works. An exception here, for
            // example from duplicate anQId values, is swallowed.
            try
            {
                //assing primary keys..
                sourceTable.PrimaryKey = new DataColumn[] { sourceTable.Columns["anQId"] };
                destinationTable.PrimaryKey = new DataColumn[] { destinationTable.Columns["anQId"] };

            }
            catch (Exception)
            {
            }

            foreach (DataRow sourceRow in sourceTable.Rows)
            {
                // Matches the transfer loop: tPA_SysParam rows all use id 1.
                int sourceRowAnQ = 1;
                if (tableName != "tPA_SysParam")
                {
                    sourceRowAnQ = (int)sourceRow["anQId"];
                }
                // -1 means "no pair found"; it stays -1 unless the identity map has the source id.
                int destinationRowAnQ = -1;


                if (sourceToDestinationIdentityMap.ContainsKey(sourceRowAnQ))
                {
                    // We have an existing identity map for the AnQId's
                    destinationRowAnQ = sourceToDestinationIdentityMap[sourceRowAnQ];
                }

                if (destinationRowAnQ == -1)
                {
                    // The source AnQId is not in the identity map
                    // meaning this is a new row so insert into the destination
                    // We deleted new row that deleted at both side in current cycle, this old way`s been used.
                    // And changed this case we`ll get pkvalues, so whereever we get the primary keys, we moved to upper code. 

                    mergeResult.DestinationInsertData.ImportRow(sourceRow);
                }
                else
                {
                    // There is an identity map for the AnQId pair
                    var destinationRow = destinationTable.Rows.Find(destinationRowAnQ);

                    // A deletion recorded on the source side wins over any destination edit,
                    // without comparing timestamps. continue skips the update and key change
                    // checks for this row.
                    if (sourceDeletedAnQIds.Contains(sourceRowAnQ))
                    {
                        // Если в локале есть запись, которую удалили в центре со времени последнего синка, а мы не смогли различить это в tPA_CDCChangesSyncLog, то мы удаляем запись в локале
                        mergeResult.DestinationDeleteAnQIds.Add(destinationRowAnQ);
                        mergeResult.DestinationDeleteData.ImportRow(destinationRow); 

                        PantheonApi.Managers.Helpers.SyncHelper.Log("Info",
                            string.Format("destination: {0}, source: {1}", destinationRowAnQ, sourceRowAnQ), tableName,
                            _config.LocalDeviceId.ToString(), null, null);
                        continue;
                    }

                    // Update candidate
                    if (sourceRow == null || destinationRow == null)
                    {
                        continue;
                    }

                    DateTime sourceRowDateTime;

                    // A missing or non-DateTime value falls back to 1900-01-01. If both sides fall
                    // back, the dates are equal and the row is skipped.
                    try
                    {
                        sourceRowDateTime = (DateTime)sourceRow[dateCompareColumnName];
                    }
                    catch
                    {
                        sourceRowDateTime = new DateTime(1900, 1, 1);
                    }

                    DateTime destinationRowDateTime;

                    try
                    {
                        destinationRowDateTime = (DateTime)destinationRow[dateCompareColumnName];
                    }
                    catch
                    {
                        destinationRowDateTime = new DateTime(1900, 1, 1);
                    }


                    // Equality is exact to the tick; a row differing by any amount goes on to the
                    // merge.
                    if (sourceRowDateTime == destinationRowDateTime)
                    {
                        // The modification times of the source and destination row are the same
                        // so don't change anything
                        continue;
                    }
                    // Applies only when the caller passed CentralToLocal. A Bidirectional call
                    // passes Bidirectional to both transfers, so its conflicts are decided by the
                    // timestamps alone.
                    if (syncDirection == SyncDirection.CentralToLocal && destinationRowDateTime > sourceRowDateTime)
                    {
                        //sync conflict should not be considered when synchronizing in the central to local direction
                        //we need the central version in any case
                        destinationRowDateTime = new DateTime(1900, 1, 1);
                    }
                    // Merge

                    // Check if there have been primary key changes to the records
                    sourceRowHasPKUpdate = sourceToDestinationIdMapPrimaryKeyChanges.ContainsKey(sourceRowAnQ);
                    destinationRowHasPKUpdate = destinationToSourceIdMapPrimaryKeyChanges.ContainsKey(destinationRowAnQ);

                    // For example, source at 10:00 and destination at 11:00 copies the destination
                    // values into a source update row that keeps the source anQId. This branch
                    // always adds a warning.
                    if (destinationRowDateTime > sourceRowDateTime)
                    {
                        // The modification time of the destination row is later
                        // than the source row so update the source
                        var updateRow = mergeResult.SourceUpdateData.NewRow();

                        foreach (DataColumn column in mergeResult.SourceUpdateData.Columns)
                        {
                            var columnName = column.ColumnName;
                            if (columnName == "anQId")
                            {
                                updateRow[columnName] = sourceRowAnQ;
                            }
                            else
                            {
                                updateRow[columnName] = destinationRow[columnName];
                            }
                        }
                        mergeResult.SourceUpdateData.Rows.Add(updateRow);

                        var warningKey = "SOURCE:" + sourceRowAnQ.ToString();
                        if (!mergeResult.TransferWarnings.ContainsKey(warningKey))
                        {
                            mergeResult.TransferWarnings.Add(warningKey, new List<SyncTransferLogData>());
                        }
                        mergeResult.TransferWarnings[warningKey].Add(new SyncTransferLogData()
                        {
                            Created = DateTime.Now,
                            Data = warningKey,
                            Message = "Edit on both ends in the same cycle - source row is updated. Possible data loss.",
                            TableName = tableName,
                            LogType = TransferLogType.Warning.ToString()
                        });
                    }
                    else
                    {
                        // The modification time of the destination row is the same or less
                        // than the source row so update the destination
                        var updateRow = mergeResult.DestinationUpdateData.NewRow();
                        // Reached when the source is newer (equal times were skipped above). All
                        // columns come from the source row and anQId is the destination id.
                        foreach (DataColumn column in mergeResult.DestinationUpdateData.Columns)
                        {
                            var columnName = column.ColumnName;
                            if (columnName == "anQId")
                            {
                                updateRow[columnName] = destinationRowAnQ;
                            }
                            else
                            {
                                updateRow[columnName] = sourceRow[columnName];
                            }
                        }
                        mergeResult.DestinationUpdateData.Rows.Add(updateRow);

                        // Warns only when the destination was also edited after the window start,
                        // that is, when both sides changed in this cycle.
                        if (destinationRowDateTime > from)
                        {
                            var warningKey = "SOURCE:" + sourceRowAnQ.ToString();
                            if (!mergeResult.TransferWarnings.ContainsKey(warningKey))
                            {
                                mergeResult.TransferWarnings.Add(warningKey, new List<SyncTransferLogData>());
                            }
                            mergeResult.TransferWarnings[warningKey].Add(new SyncTransferLogData()
                            {
                                Created = DateTime.Now,
                                Data = warningKey,
                                Message = "Edit on both ends in the same cycle - destination row is updated. Possible data loss.",
                                TableName = tableName,
                                LogType = TransferLogType.Warning.ToString()
                            });
                        }
                    }

                    // When both sides changed the key, the newer row's key wins. Because the
                    // destination date may have been forced to 1900 above, the source key always
                    // wins in CentralToLocal mode.
                    if (sourceRowHasPKUpdate && destinationRowHasPKUpdate)
                    {
                        //PK Update for both source and destination
                        if (sourceRowDateTime > destinationRowDateTime)
                        {
                            var sourcePkUpdateRow = mergeResult.DestinationPkUpdateData.NewRow();

                            // The old key is read from the current destination row and the new key
                            // from the source side's recorded new values for this anQId.
                            var oldPrimaryKeyValues = GeneratePrimaryKeyDataFromRow(destinationRow, primaryKeyDefinition);
                            var newPrimaryKeyValues = sourceNewPrimaryKeyValues[sourceRowAnQ];

                            sourcePkUpdateRow = _helperService.PopulatePrimaryKeyChangesDataRow(newPrimaryKeyValues, oldPrimaryKeyValues, sourcePkUpdateRow);
                            mergeResult.DestinationPkUpdateData.Rows.Add(sourcePkUpdateRow);

                            var warningKey = "SOURCE:" + sourceRowAnQ.ToString();
                            if (!mergeResult.TransferWarnings.ContainsKey(warningKey))
                            {
                                mergeResult.TransferWarnings.Add(warningKey, new List<SyncTransferLogData>());
                            }
                            mergeResult.TransferWarnings[warningKey].Add(new SyncTransferLogData()
                            {
                                Created = DateTime.Now,
                                Data = warningKey,
                                Message = "PK Edit on both ends in the same cycle - destination row is updated. Possible data loss.",
                                TableName = tableName,
                                LogType = TransferLogType.PrimaryKey.ToString()
                            });
                        }
                        else
                        {
                            // This row goes to the source side: its old key comes from the source
                            // row and its new key from the destination side's recorded new values.
                            var destinationPkUpdateRow = mergeResult.SourcePkUpdateData.NewRow();

                            var oldPrimaryKeyValues = GeneratePrimaryKeyDataFromRow(sourceRow, primaryKeyDefinition);
                            var newPrimaryKeyValues = destinationNewPrimaryKeyValues[destinationRowAnQ];

                            destinationPkUpdateRow = _helperService.PopulatePrimaryKeyChangesDataRow(newPrimaryKeyValues, oldPrimaryKeyValues, destinationPkUpdateRow);
                            mergeResult.SourcePkUpdateData.Rows.Add(destinationPkUpdateRow);

                            var warningKey = "SOURCE:" + sourceRowAnQ.ToString();
                            if (!mergeResult.TransferWarnings.ContainsKey(warningKey))
                            {
                                mergeResult.TransferWarnings.Add(warningKey, new List<SyncTransferLogData>());
                            }
                            mergeResult.TransferWarnings[warningKey].Add(new SyncTransferLogData()
                            {
                                Created = DateTime.Now,
                                Data = warningKey,
                                Message = "PK Edit on both ends in the same cycle - source row is updated. Possible data loss.",
                                TableName = tableName,
                                LogType = TransferLogType.PrimaryKey.ToString()
                            });
                        }
                    }
                    else if (sourceRowHasPKUpdate)
                    {
                        //PK Update for only source
                        var sourcePkUpdateRow = mergeResult.DestinationPkUpdateData.NewRow();

                        var oldPrimaryKeyValues = GeneratePrimaryKeyDataFromRow(destinationRow, primaryKeyDefinition);
                        var newPrimaryKeyValues = sourceNewPrimaryKeyValues[sourceRowAnQ];

                        sourcePkUpdateRow = _helperService.PopulatePrimaryKeyChangesDataRow(newPrimaryKeyValues, oldPrimaryKeyValues, sourcePkUpdateRow);
                        mergeResult.DestinationPkUpdateData.Rows.Add(sourcePkUpdateRow);
                    }
                    else if (destinationRowHasPKUpdate)
                    {
                        //PK Update for only destination
                        var destinationPkUpdateRow = mergeResult.SourcePkUpdateData.NewRow();

                        var oldPrimaryKeyValues = GeneratePrimaryKeyDataFromRow(sourceRow, primaryKeyDefinition);
                        var newPrimaryKeyValues = destinationNewPrimaryKeyValues[destinationRowAnQ];

                        destinationPkUpdateRow = _helperService.PopulatePrimaryKeyChangesDataRow(newPrimaryKeyValues, oldPrimaryKeyValues, destinationPkUpdateRow);
                        mergeResult.SourcePkUpdateData.Rows.Add(destinationPkUpdateRow);

                    }
                }
            }

            // These fallbacks guarantee that callers can read Rows.Count on every result table.
            if (mergeResult.SourceInsertData == null)
            {
                mergeResult.SourceInsertData = new DataTable();
            }

            if (mergeResult.SourceUpdateData == null)
            {
                mergeResult.SourceUpdateData = new DataTable();
            }

            if (mergeResult.SourcePkUpdateData == null)
            {
                mergeResult.SourcePkUpdateData = new DataTable();
            }

            if (mergeResult.SourceDeleteData == null)
            {
                mergeResult.SourceDeleteData = new DataTable();
            }

            if (mergeResult.DestinationInsertData == null)
            {
                mergeResult.DestinationInsertData = new DataTable();
            }

            if (mergeResult.DestinationUpdateData == null)
            {
                mergeResult.DestinationUpdateData = new DataTable();
            }

            if (mergeResult.DestinationPkUpdateData == null)
            {
                mergeResult.DestinationPkUpdateData = new DataTable();
            }

            if (mergeResult.DestinationDeleteData == null)
            {
                mergeResult.DestinationDeleteData = new DataTable();
            }

            return mergeResult;
        }

        /// <summary>
        /// Builds key values straight from a row. The definition is copied into a new dictionary,
        /// so the result does not share the definition's dictionary instance. Values are added in
        /// column-name order, and the row must contain every key column or the indexer throws.
        /// </summary>
        private PrimaryKeyData GeneratePrimaryKeyDataFromRow(DataRow row, PrimaryKeyDefinitionData primaryKeyDefinition)
        {
            var primaryKeyData = new PrimaryKeyData(primaryKeyDefinition.PrimaryKeyType);
            primaryKeyData.Definition = primaryKeyDefinition.Definition.ToDictionary(d => d.Key, d => d.Value);

            foreach (var kv in primaryKeyDefinition.Definition.OrderBy(v => v.Key))
            {
                primaryKeyData.Values.Add(kv.Value.ColumnName, row[kv.Value.ColumnName]);
            }
            return primaryKeyData;
        }
    }
}
