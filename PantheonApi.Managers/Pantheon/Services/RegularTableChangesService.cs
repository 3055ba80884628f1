/*
 * Synchronizes the changed rows of one ordinary table between a local database and a central one,
 * inside a time window, in one or both directions. SyncRegularTableChanges first loads the
 * primary-key rename and delete sets through a loader built from the change-tracking and remote
 * repositories. It then runs TransferRegularSourceToDestination once for each chosen direction,
 * with source and destination swapped, and merges the two results. Each transfer reads source rows
 * page by page, fetches the matching destination rows under translated keys, and lets
 * MergeRegularData choose inserts, updates, deletes and key rewrites for both sides before
 * applying them in a fixed order. Keys are compared throughout as JSON strings of the key columns
 * sorted by name.
 */
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Managers.Helpers;
using PantheonApi.Managers.Pantheon.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonSync.Common.Enumerations;

namespace PantheonApi.Managers.Pantheon.Services
{
    /// <summary>
    /// Implements IRegularTableChangesService; its fields are assigned once in the constructor, so
    /// every call builds its own key maps, tables and results.
    /// </summary>
    public class RegularTableChangesService : IRegularTableChangesService
    {
        /// <summary>
        /// Repository for the local database; it is the source when local changes go to central and
        /// the destination on the way back.
        /// </summary>
        private readonly IPantheonDataRepository _localDataRepository;
        /// <summary>
        /// Repository for the central database; it plays the opposite role and is also handed to
        /// the key-change loader.
        /// </summary>
        private readonly IPantheonRemoteDataRepository _remoteDataRepository;
        /// <summary>
        /// Used only to build the primary-key change loader for the window.
        /// </summary>
        private readonly IPantheonChangeTrackingRepository _changeTrackingRepository;
        /// <summary>
        /// Builds the schema of the key-update tables and fills their rows from a pair of keys.
        /// </summary>
        private readonly IHelperService _helperService;
        /// <summary>
        /// Supplies LocalDeviceId, which is passed to every insert, update and key-update call and
        /// to each error log line.
        /// </summary>
        private readonly AppConfig _config;

        public RegularTableChangesService(
            IPantheonDataRepository localDataRepository,
            IPantheonRemoteDataRepository remoteDataRepository,
            IPantheonChangeTrackingRepository changeTrackingRepository,
            IHelperService helperService,
            AppConfig config)
        {
            _localDataRepository = localDataRepository;
            _remoteDataRepository = remoteDataRepository;
            _changeTrackingRepository = changeTrackingRepository;
            _helperService = helperService;
            _config = config;
        }


        /// <summary>
        /// Returns the combined counts and warnings of both directions; a direction that is not
        /// selected contributes an empty TransferResult. Key renames and deletes are loaded once
        /// and reused for both passes, so the central-to-local pass works from the same key maps as
        /// the first pass, even after the first pass has written to central.
        /// </summary>
        public async Task<TransferResult> SyncRegularTableChanges(
                string cycleId,
                DateTimeOffset from,
                DateTimeOffset to,
                string tableName,
                PrimaryKeyDefinitionData primaryKeyDefinition,
                string transferColumns,
                string dateCompareColumnName,
                string orderColumnName,
                bool disableIntegrityTriggers,
                SyncDirection syncDirection)
        {
            //Load changes
            var primaryKeyChanges = await LoadRegularPrimaryKeyChanges(
                                            from,
                                            to,
                                            tableName,
                                            primaryKeyDefinition
                                            );

            // The value maps turn a serialized key ID into its PrimaryKeyData; the delete maps
            // hold the keys removed on that side during the window.
            var localPrimaryKeyValues = primaryKeyChanges.GetLocalPrimaryKeyValues();
            var centralPrimaryKeyValues = primaryKeyChanges.GetCentralPrimaryKeyValues();
            var selectColumnNamesList = transferColumns.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var localPrimaryKeyDeletes = primaryKeyChanges.GetLocalPrimaryKeyDeletes();
            var centralPrimaryKeyDeletes = primaryKeyChanges.GetCentralPrimaryKeyDeletes();

            var localToCentralTransferResult = new TransferResult();
            var centralToLocalTransferResult = new TransferResult();

            // Page size for reading source rows; each page costs one destination lookup, one merge
            // and up to eight write calls.
            var batchSize = 2000;

            if (syncDirection == SyncDirection.Both || syncDirection == SyncDirection.LocalToCentral)
            {
                // Local to central: local renames are taken from the NewToOld map and central
                // renames from the OldToNew map, which the transfer applies in that order to turn
                // a local key into the key central uses.
                localToCentralTransferResult = await TransferRegularSourceToDestination(tableName,
                transferColumns,
                dateCompareColumnName,
                orderColumnName,
                primaryKeyDefinition,
                _localDataRepository,
                _remoteDataRepository,
                primaryKeyChanges.LocalPrimaryKeyChanges.NewToOldChanges,
                primaryKeyChanges.CentralPrimaryKeyChanges.OldToNewChanges,
                localPrimaryKeyValues,
                localPrimaryKeyDeletes,
                centralPrimaryKeyValues,
                centralPrimaryKeyDeletes,
                from,
                to,
                batchSize,
                disableIntegrityTriggers);
            }

            // Now transfer from central to local
            if (syncDirection == SyncDirection.Both || syncDirection == SyncDirection.CentralToLocal)
            {
                // Central to local repeats the first call with every local and central argument
                // swapped, so the same merge rules serve both directions.
                centralToLocalTransferResult = await TransferRegularSourceToDestination(tableName,
                    transferColumns,
                    dateCompareColumnName,
                    orderColumnName,
                    primaryKeyDefinition,
                    _remoteDataRepository,
                    _localDataRepository,
                    primaryKeyChanges.CentralPrimaryKeyChanges.NewToOldChanges,
                    primaryKeyChanges.LocalPrimaryKeyChanges.OldToNewChanges,
                    centralPrimaryKeyValues,
                    centralPrimaryKeyDeletes,
                    localPrimaryKeyValues,
                    localPrimaryKeyDeletes,
                    from,
                    to,
                    batchSize,
                    disableIntegrityTriggers);
            }

            return TransferResult.Merge(
                localToCentralTransferResult,
                centralToLocalTransferResult);
        }

        /// <summary>
        /// Asks the factory for a loader suited to this table and key definition, and runs it once;
        /// its result carries the local and central rename, value and delete maps.
        /// </summary>
        private async Task<RegularPrimaryKeyChanges> LoadRegularPrimaryKeyChanges(DateTimeOffset from, DateTimeOffset to, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition)
        {
            var regularChangesLoader = PantheonApi.Managers.Helpers.PrimaryKeyChangeLoaderFactory.GetLoader(
                _changeTrackingRepository,
                _remoteDataRepository,
                tableName,
                from,
                to,
                primaryKeyDefinition
            );
            return await regularChangesLoader.LoadChanges();
        }

        /// <summary>
        /// Reads source rows changed between from and to, ordered by orderColumnName, one page at a
        /// time, and applies the actions chosen by MergeRegularData to both repositories for each
        /// page. Each write step has its own try/catch that logs through SyncHelper and goes on. A
        /// failing step therefore leaves its count unchanged, and the later steps still run.
        /// Returns the accumulated counts and warnings.
        /// </summary>
        private async Task<TransferResult> TransferRegularSourceToDestination(string tableName, string columnNames, string dateCompareColumnName, string orderColumnName, PrimaryKeyDefinitionData primaryKeyDefinition, IPantheonDataRepository sourceRepository, IPantheonDataRepository destinationRepository, Dictionary<string, string> sourcePkChanges, Dictionary<string, string> destinationPkChanges, Dictionary<string, PrimaryKeyData> sourcePrimaryKeys, Dictionary<string, PrimaryKeyData> sourcePrimaryKeyDeletes, Dictionary<string, PrimaryKeyData> destinationPrimaryKeys, Dictionary<string, PrimaryKeyData> destinationPrimaryKeyDeletes, DateTimeOffset from, DateTimeOffset to, int batchSize, bool disableIntegrityTriggers)
        {
            var skip = 0;
            var take = batchSize;
            // The comma-separated column list with empty entries dropped, so "Id,,Name" gives Id
            // and Name; the same list is used for every page.
            var selectColumnNamesList = columnNames.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // First page: skip 0, take batchSize.
            var sourceData = await sourceRepository.GetDataAsync(
                                    tableName,
                                    selectColumnNamesList,
                                    orderColumnName,
                                    dateCompareColumnName,
                                    from,
                                    to,
                                    skip,
                                    take);
            DataTable destinationData = null;
            var transferResult = new TransferResult();
            var newSourcePrimaryKeyId = "";
            PrimaryKeyData newSourcePrimaryKey = null;

            var rewrittenPrimaryKeyId = "";
            PrimaryKeyData rewrittenPrimaryKey = null;
            var newDestinationPrimaryKeyId = "";
            PrimaryKeyData newDestinationPrimaryKey = null;

            // The serializer turns the sorted key/value pairs into the ID string; one key column
            // Id holding 5 gives [{"Key":"Id","Value":5}]. MergeRegularData builds IDs the same
            // way, and dictionary lookups only hit when both sides match exactly.
            var serializer = new JavaScriptSerializer();

            var firstRun = true;
            // Runs while pages return rows. On the first pass it also runs with an empty page when
            // there are source deletes or renames, because MergeRegularData builds the destination
            // deletes and key updates for those from the maps alone.
            while (sourceData.Rows.Count > 0 || (firstRun && (sourcePrimaryKeyDeletes.Count > 0 || sourcePkChanges.Count > 0)))
            {
                firstRun = false;
                // Snapshot of the running delete total, so the deletes made by this page alone can
                // be worked out when skip advances.
                var sourceRowDeletes = transferResult.NumberOfSourceRowDeletes;
                List<PrimaryKeyData> primaryKeyDatas = new List<PrimaryKeyData>();
                foreach (DataRow dataRow in sourceData.Rows)
                {
                    newSourcePrimaryKey = new PrimaryKeyData(primaryKeyDefinition.PrimaryKeyType);
                    newSourcePrimaryKey.SetDefinition(primaryKeyDefinition);
                    foreach (var pkCol in primaryKeyDefinition.Definition.Values)
                    {
                        newSourcePrimaryKey.AddValue(pkCol.ColumnName, dataRow[pkCol.ColumnName]);
                    }
                    // Ordering by column name makes the ID independent of the order in which the
                    // key columns were added.
                    newSourcePrimaryKeyId =
                        serializer.Serialize(
                            newSourcePrimaryKey.Values.OrderBy(v => v.Key).ToList());
                    // A key renamed at the source maps through sourcePkChanges to its other form;
                    // a key that was not renamed keeps its own ID.
                    rewrittenPrimaryKeyId = sourcePkChanges.ContainsKey(newSourcePrimaryKeyId) ? sourcePkChanges[newSourcePrimaryKeyId] : newSourcePrimaryKeyId;
                    rewrittenPrimaryKey = sourcePrimaryKeys.ContainsKey(rewrittenPrimaryKeyId) ? sourcePrimaryKeys[rewrittenPrimaryKeyId] : newSourcePrimaryKey;

                    newDestinationPrimaryKeyId = rewrittenPrimaryKeyId;
                    newDestinationPrimaryKey = rewrittenPrimaryKey;

                    // The ID is then passed through the destination's own renames. If
                    // destinationPkChanges maps the ID for Id 7 to the ID for Id 9, the
                    // destination is asked for the row with Id 9.
                    newDestinationPrimaryKeyId = destinationPkChanges.ContainsKey(newDestinationPrimaryKeyId) ? destinationPkChanges[newDestinationPrimaryKeyId] : newDestinationPrimaryKeyId;
                    newDestinationPrimaryKey = destinationPrimaryKeys.ContainsKey(newDestinationPrimaryKeyId) ? destinationPrimaryKeys[newDestinationPrimaryKeyId] : newDestinationPrimaryKey;

                    // One key per source row, collected for a single batched destination query.
                    primaryKeyDatas.Add(newDestinationPrimaryKey);
                }

                destinationData = await destinationRepository.GetByPrimaryKeyAsync(tableName, primaryKeyDatas);
                // When nothing usable comes back, an empty copy of the source schema takes its
                // place. The key columns then exist, and every Find in the merge returns null,
                // which sends each row to the insert or source-delete path.
                if (destinationData == null || destinationData.Columns.Count == 0)
                {
                    destinationData = sourceData.Clone();
                }
                //Make primary key columns based on key data
                var realSourcePkColumns = new List<DataColumn>();
                var realDestinationPkColumns = new List<DataColumn>();
                // Key columns are gathered in the order of the definition's values; Rows.Find
                // later matches its value array against them position by position.
                foreach (var pkCol in primaryKeyDefinition.Definition.Values)
                {
                    foreach (DataColumn dataColumn in sourceData.Columns)
                    {
                        if (dataColumn.ColumnName == pkCol.ColumnName)
                        {
                            realSourcePkColumns.Add(dataColumn);
                        }
                    }
                    foreach (DataColumn dataColumn in destinationData.Columns)
                    {
                        if (dataColumn.ColumnName == pkCol.ColumnName)
                        {
                            realDestinationPkColumns.Add(dataColumn);
                        }
                    }
                }

                // DataTable.Rows.Find needs PrimaryKey to be set, and the merge relies on it.
                // Setting it also makes a table refuse two rows with the same key values.
                sourceData.PrimaryKey = realSourcePkColumns.ToArray();
                destinationData.PrimaryKey = realDestinationPkColumns.ToArray();

                //Determine action to take
                var mergedData =
                    MergeRegularData(
                        tableName,
                        dateCompareColumnName,
                        primaryKeyDefinition,
                        sourceData,
                        destinationData,
                        sourcePkChanges,
                        destinationPkChanges,
                        sourcePrimaryKeys,
                        destinationPrimaryKeys,
                        sourcePrimaryKeyDeletes,
                        destinationPrimaryKeyDeletes,
                        from.LocalDateTime,
                        to.LocalDateTime);

                // Warnings from every page are appended under their key ID, so a key seen in
                // several pages keeps all its entries.
                foreach (var transferWarning in mergedData.TransferWarnings)
                {
                    if (!transferResult.TransferWarnings.ContainsKey(transferWarning.Key))
                    {
                        transferResult.TransferWarnings.Add(transferWarning.Key, new List<SyncTransferLogData>());
                    }
                    transferResult.TransferWarnings[transferWarning.Key].AddRange(transferWarning.Value);
                }

                //Delete data from source
                if (mergedData.SourceDeleteData.Rows.Count > 0)
                {
                    try
                    {
                        // Each delete row is reduced to the columns that belong to the key
                        // definition; all other columns are ignored.
                        var primaryKeyRows = new List<PrimaryKeyData>();
                        foreach (DataRow row in mergedData.SourceDeleteData.Rows)
                        {
                            var primaryKeyData = new PrimaryKeyData(primaryKeyDefinition.PrimaryKeyType);
                            primaryKeyData.SetDefinition(primaryKeyDefinition);
                            foreach (DataColumn column in mergedData.SourceDeleteData.Columns)
                            {
                                if (primaryKeyDefinition.Definition.ContainsKey(column.ColumnName))
                                {
                                    primaryKeyData.AddValue(column.ColumnName, row[column.ColumnName]);
                                }
                            }
                            primaryKeyRows.Add(primaryKeyData);
                        }
                        // Only the first row is checked. If its key has a different number of
                        // values than the definition, the exception is caught below and logged,
                        // and nothing from this batch is deleted.
                        if (primaryKeyRows.First().Values.Count != primaryKeyDefinition.Definition.Count)
                        {
                            throw new ArgumentException(string.Format("_transferSourceToDestination: Invalid number of primary key columns."));
                        }
                        // The count the repository reports is added to the total, which also
                        // drives the skip adjustment at the end of the page.
                        var deleteCount = await sourceRepository.DeleteAsync(tableName, primaryKeyRows);
                        transferResult.NumberOfSourceRowDeletes += deleteCount;
                    }
                    catch (Exception ex)
                    {
                        // The error is logged with the table name, the local device ID and the
                        // exception message, and processing continues with the insert step.
                        SyncHelper.Log("Error", "Error deleting data from " + tableName, tableName, _config.LocalDeviceId.ToString(), ex.Message);
                    }
                }

                //Insert data to source
                if (mergedData.SourceInsertData.Rows.Count > 0)
                {
                    try
                    {
                        var rowsInserted = await sourceRepository.InsertAsync(_config.LocalDeviceId, tableName, mergedData.SourceInsertData, disableIntegrityTriggers);
                        transferResult.NumberOfSourceRowInserts += rowsInserted;
                    }
                    catch (Exception ex)
                    {
                        SyncHelper.Log("Error", "Error inserting into " + tableName, tableName, _config.LocalDeviceId.ToString(), ex.Message);
                    }
                }

                //Update PKs in source
                if (mergedData.SourcePkUpdateData.Rows.Count > 0)
                {
                    try
                    {
                        // Key rewrites run before data updates on each side, so an update row that
                        // carries the other side's key finds the row already renamed to it;
                        // from.LocalDateTime is passed as the time argument.
                        var updatedRows = await sourceRepository.UpdatePrimaryKeysAsync(_config.LocalDeviceId, tableName, primaryKeyDefinition, mergedData.SourcePkUpdateData, from.LocalDateTime);
                        transferResult.NumberOfSourceRowPkUpdates += updatedRows;
                    }
                    catch (Exception ex)
                    {
                        SyncHelper.Log("Error", "Error updating PK for " + tableName, tableName, _config.LocalDeviceId.ToString(), ex.Message);
                    }
                }

                //Update data in source
                if (mergedData.SourceUpdateData.Rows.Count > 0)
                {
                    try
                    {
                        // Rows are matched on the columns named in primaryKeyDefinition.
                        var updatedRows = await sourceRepository.UpdateAsync(_config.LocalDeviceId, tableName, primaryKeyDefinition, mergedData.SourceUpdateData, disableIntegrityTriggers);
                        transferResult.NumberOfSourceRowUpdates += updatedRows;
                    }
                    catch (Exception ex)
                    {
                        SyncHelper.Log("Error", "Error updating data for " + tableName, tableName, _config.LocalDeviceId.ToString(), ex.Message);
                    }
                }

                //Delete data in destination
                if (mergedData.DestinationDeleteData.Rows.Count > 0)
                {
                    try
                    {
                        var primaryKeyRows = new List<PrimaryKeyData>();
                        foreach (DataRow row in mergedData.DestinationDeleteData.Rows)
                        {
                            var primaryKeyData = new PrimaryKeyData(primaryKeyDefinition.PrimaryKeyType);
                            primaryKeyData.SetDefinition(primaryKeyDefinition);
                            foreach (DataColumn column in mergedData.DestinationDeleteData.Columns)
                            {
                                if (primaryKeyDefinition.Definition.ContainsKey(column.ColumnName))
                                {
                                    primaryKeyData.AddValue(column.ColumnName, row[column.ColumnName]);
                                }
                            }
                            primaryKeyRows.Add(primaryKeyData);
                        }
                        // Same single-row check as the source delete; a mismatch is logged and
                        // skips the whole destination delete batch.
                        if (primaryKeyRows.First().Values.Count != primaryKeyDefinition.Definition.Count)
                        {
                            throw new ArgumentException(string.Format("_transferSourceToDestination: Invalid number of primary key columns."));
                        }
                        // The count reported by the destination repository is kept separately from
                        // source deletes and does not affect paging.
                        var deleteCount = await destinationRepository.DeleteAsync(tableName, primaryKeyRows);
                        transferResult.NumberOfDestinationRowDeletes += deleteCount;
                    }
                    catch (Exception ex)
                    {
                        SyncHelper.Log("Error", "Error deleting data from " + tableName, tableName, _config.LocalDeviceId.ToString(), ex.Message);
                    }
                }

                //Insert data to destination
                if (mergedData.DestinationInsertData.Rows.Count > 0)
                {
                    try
                    {
                        // Receives new rows and, when the destination is empty, every row of the
                        // page.
                        var rowsInserted = await destinationRepository.InsertAsync(_config.LocalDeviceId, tableName, mergedData.DestinationInsertData, disableIntegrityTriggers);
                        transferResult.NumberOfDestinationRowInserts += rowsInserted;
                    }
                    catch (Exception ex)
                    {
                        SyncHelper.Log("Error", "Error inserting data into " + tableName, tableName, _config.LocalDeviceId.ToString(), ex.Message);
                    }
                }
                //Update PKs in destination
                if (mergedData.DestinationPkUpdateData.Rows.Count > 0)
                {
                    try
                    {
                        // Applies the rename rows built from the source rename map and from key
                        // conflicts found in this page.
                        var updatedRows = await destinationRepository.UpdatePrimaryKeysAsync(_config.LocalDeviceId, tableName, primaryKeyDefinition, mergedData.DestinationPkUpdateData, from.LocalDateTime);
                        transferResult.NumberOfDestinationRowPkUpdates += updatedRows;
                    }
                    catch (Exception ex)
                    {
                        SyncHelper.Log("Error", "Error updating PK for " + tableName, tableName, _config.LocalDeviceId.ToString(), ex.Message);
                    }
                }

                //Update data in destination
                if (mergedData.DestinationUpdateData.Rows.Count > 0)
                {
                    try
                    {
                        // Writes the rows in which the source won the date comparison.
                        var updatedRows = await destinationRepository.UpdateAsync(_config.LocalDeviceId, tableName, primaryKeyDefinition, mergedData.DestinationUpdateData, disableIntegrityTriggers);
                        transferResult.NumberOfDestinationRowUpdates += updatedRows;
                    }
                    catch (Exception ex)
                    {
                        SyncHelper.Log("Error", "Error updating data for " + tableName, tableName, _config.LocalDeviceId.ToString(), ex.Message);
                    }
                }
                // the rows deleted from the source have left the window the next page is counted in
                skip += take - (transferResult.NumberOfSourceRowDeletes - sourceRowDeletes);
                // With take 2000 and 5 of this page's rows deleted from the source, skip grows by
                // 1995 instead of 2000. The loop ends once a page comes back empty.
                sourceData = await sourceRepository.GetDataAsync(tableName, selectColumnNamesList, orderColumnName, dateCompareColumnName, from, to, skip, take);

            }
            return transferResult;
        }

        /// <summary>
        /// Builds, without touching a database, the insert, update, delete and key-update tables
        /// for each side, plus the warnings, for one page. Destination key updates for renames and
        /// destination deletes come straight from the maps. Each source row is then looked up in
        /// destinationTable under its translated key and routed by whether the row exists, by the
        /// delete sets and by the date column.
        /// </summary>
        private MergeResult MergeRegularData(string tableName, string dateCompareColumnName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable sourceTable, DataTable destinationTable, Dictionary<string, string> sourcePkChanges, Dictionary<string, string> destinationPkChanges, Dictionary<string, PrimaryKeyData> sourcePrimaryKeys, Dictionary<string, PrimaryKeyData> destinationPrimaryKeys, Dictionary<string, PrimaryKeyData> sourcePrimaryKeyDeletes, Dictionary<string, PrimaryKeyData> destinationPrimaryKeyDeletes, DateTime from, DateTime to)
        {
            // Insert, update and delete tables are empty copies of the source schema. The two
            // key-update tables use the helper's schema, which the loop below fills by key column
            // name and by name plus "_new".
            var result = new MergeResult
            {
                SourceInsertData = sourceTable.Clone(),
                SourceUpdateData = sourceTable.Clone(),
                SourceDeleteData = sourceTable.Clone(),
                SourcePkUpdateData = _helperService.GeneratePrimaryKeyChangesDataTableSchema(primaryKeyDefinition),
                DestinationInsertData = sourceTable.Clone(),
                DestinationUpdateData = sourceTable.Clone(),
                DestinationDeleteData = sourceTable.Clone(),
                DestinationPkUpdateData = _helperService.GeneratePrimaryKeyChangesDataTableSchema(primaryKeyDefinition),
                TransferWarnings = new Dictionary<string, List<SyncTransferLogData>>()
            };

            // Set again for every source row: whether this side's rename map changed the row's
            // key, and whether the destination's map then changed it further.
            var sourcePkRewritten = false;
            var destinationPkRewritten = false;
            var newSourcePrimaryKeyId = "";
            PrimaryKeyData newSourcePrimaryKey = null;

            var rewrittenPrimaryKeyId = "";
            PrimaryKeyData rewrittenPrimaryKey = null;
            var newDestinationPrimaryKeyId = "";
            PrimaryKeyData newDestinationPrimaryKey = null;

            // Reads IDs back as lists of Key/Value dictionaries, the shape the serializer wrote
            // them in.
            var serializer = new JavaScriptSerializer();

            //Get Destination Pk Changes
            foreach (var pkChange in sourcePkChanges)
            {
                // Every source rename becomes a destination key-update row, whether or not the
                // renamed row is in this page. The map's value fills the plain key columns and its
                // key fills the "_new" columns. An entry from the ID for Id 3 to the ID for Id 8
                // gives Id 8 and Id_new 3.
                var pkChangeRow = result.DestinationPkUpdateData.NewRow();
                var oldPkValues =
                    serializer.Deserialize<List<Dictionary<string, string>>>(
                        pkChange.Key);
                var newPkValues =
                    serializer.Deserialize<List<Dictionary<string, string>>>(
                        pkChange.Value);

                foreach (var pkValue in newPkValues)
                {
                    pkChangeRow[pkValue["Key"]] = pkValue["Value"];
                }
                foreach (var pkValue in oldPkValues)
                {
                    pkChangeRow[pkValue["Key"] + "_new"] = pkValue["Value"];
                }
                result.DestinationPkUpdateData.Rows.Add(pkChangeRow);
            }

            //Get Destination Deletes
            foreach (var pkChange in sourcePrimaryKeyDeletes)
            {
                // Every key deleted at the source becomes a destination delete row; only the key
                // columns are set, which is all the delete step reads.
                var row = result.DestinationDeleteData.NewRow();
                foreach (var pkValue in pkChange.Value.Values)
                {
                    row[pkValue.Key] = pkValue.Value;
                }
                result.DestinationDeleteData.Rows.Add(row);
            }


            foreach (DataRow sourceRow in sourceTable.Rows)
            {
                // The ID is built exactly as in the transfer loop, so it matches the keys used to
                // fetch destinationTable.
                newSourcePrimaryKey = new PrimaryKeyData(primaryKeyDefinition.PrimaryKeyType);
                newSourcePrimaryKey.SetDefinition(primaryKeyDefinition);
                foreach (var pkCol in primaryKeyDefinition.Definition.Values)
                {
                    newSourcePrimaryKey.AddValue(pkCol.ColumnName, sourceRow[pkCol.ColumnName]);
                }
                newSourcePrimaryKeyId =
                    serializer.Serialize(
                        newSourcePrimaryKey.Values.OrderBy(v => v.Key).ToList());
                rewrittenPrimaryKeyId = sourcePkChanges.ContainsKey(newSourcePrimaryKeyId) ? sourcePkChanges[newSourcePrimaryKeyId] : newSourcePrimaryKeyId;
                rewrittenPrimaryKey = sourcePrimaryKeys.ContainsKey(rewrittenPrimaryKeyId) ? sourcePrimaryKeys[rewrittenPrimaryKeyId] : newSourcePrimaryKey;

                newDestinationPrimaryKeyId = rewrittenPrimaryKeyId;
                newDestinationPrimaryKey = rewrittenPrimaryKey;

                newDestinationPrimaryKeyId = destinationPkChanges.ContainsKey(newDestinationPrimaryKeyId) ? destinationPkChanges[newDestinationPrimaryKeyId] : newDestinationPrimaryKeyId;
                newDestinationPrimaryKey = destinationPrimaryKeys.ContainsKey(newDestinationPrimaryKeyId) ? destinationPrimaryKeys[newDestinationPrimaryKeyId] : newDestinationPrimaryKey;

                // The two flags compare IDs before and after each map was applied.
                sourcePkRewritten = newSourcePrimaryKeyId != rewrittenPrimaryKeyId;
                destinationPkRewritten = newDestinationPrimaryKeyId != rewrittenPrimaryKeyId;

                // Looks up the row by the destination key's values in the order
                // ValuesToObjectArray gives them, which has to follow the PrimaryKey columns the
                // caller set.
                var destinationRow = destinationTable.Rows.Find(newDestinationPrimaryKey.ValuesToObjectArray());
                // True when this key was deleted at the source and some other source key was
                // renamed to it, which makes the delete part of a key swap rather than a plain
                // removal.
                var isPkDelete = sourcePrimaryKeyDeletes.ContainsKey(newSourcePrimaryKeyId) && sourcePkChanges.Values.Any(value => value == newSourcePrimaryKeyId);

                // No destination row: when the destination deleted this key and the delete is not
                // part of a swap, the deletion is carried back by removing the source row;
                // otherwise the row is inserted into the destination.
                if (destinationRow == null)
                {
                    if (destinationPrimaryKeyDeletes.ContainsKey(newDestinationPrimaryKeyId) &&
                        !isPkDelete)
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
                    // Handle the same row having different changes
                    var sourceDate = (DateTime)sourceRow[dateCompareColumnName];
                    // Both rows must hold a non-null DateTime in the date column, or the cast
                    // throws. Equal dates write nothing for this row.
                    var destinationDate = (DateTime)destinationRow[dateCompareColumnName];
                    // A row counts as changed in this cycle only when its date is later than the
                    // window start; a date exactly at from does not count.
                    bool sourceRowChangedInCurrentCycle = sourceDate > from;
                    bool destinationRowChangedInCurrentCycle = destinationDate > from;
                    if (sourceDate != destinationDate)
                    {
                        // The source row is newer, so its data goes to the destination; a warning
                        // is added first if the destination row also changed in this window.
                        if (sourceDate > destinationDate)
                        {
                            if (destinationRowChangedInCurrentCycle)
                            {
                                // Conflict happened, source wins
                                if (!result.TransferWarnings.ContainsKey(newSourcePrimaryKeyId))
                                {
                                    result.TransferWarnings.Add(newSourcePrimaryKeyId, new List<SyncTransferLogData>());
                                }
                                result.TransferWarnings[newSourcePrimaryKeyId].Add(
                                    new SyncTransferLogData
                                    {
                                        Created = DateTime.Now,
                                        Data = newSourcePrimaryKeyId,
                                        Exception = null,
                                        Id = 0,
                                        Message = "Destination row changed in the same sync cycle.",
                                        TableName = tableName,
                                        LogType = TransferLogType.Warning.ToString()
                                    });
                            }

                            // The source renamed its key. If the destination also renamed it to a
                            // different key, a destination key-update row built from the source
                            // key and then the destination key is added, and a SwitchWarning is
                            // logged under the source ID.
                            if (sourcePkRewritten)
                            {
                                if (destinationPkRewritten && newSourcePrimaryKeyId != newDestinationPrimaryKeyId)
                                {
                                    var original = result.DestinationPkUpdateData.NewRow();

                                    original = _helperService.PopulatePrimaryKeyChangesDataRow(newSourcePrimaryKey, newDestinationPrimaryKey, original);
                                    result.DestinationPkUpdateData.Rows.Add(original);

                                    // Log Integrity Case 7 - Switch
                                    if (!result.TransferWarnings.ContainsKey(newSourcePrimaryKeyId))
                                    {
                                        result.TransferWarnings.Add(newSourcePrimaryKeyId, new List<SyncTransferLogData>());
                                    }
                                    // The Data text is itself JSON because both IDs are JSON
                                    // arrays, for example
                                    // {"direction":"SOURCE_TO_DESTINATION","newKey":[...],"rewrittenKey":[...]}.
                                    result.TransferWarnings[newSourcePrimaryKeyId].Add(
                                        new SyncTransferLogData
                                        {
                                            Created = DateTime.Now,
                                            Data = "{\"direction\":\"SOURCE_TO_DESTINATION\",\"newKey\":" + newSourcePrimaryKeyId + "," + "\"rewrittenKey\":" + newDestinationPrimaryKeyId + "}",
                                            Exception = null,
                                            Id = 0,
                                            Message = "Destination primary key changed in the same sync cycle.",
                                            TableName = tableName,
                                            LogType = TransferLogType.SwitchWarning.ToString()
                                        });
                                }

                                // In a key swap, the destination row stored under the source's key
                                // is queued for deletion, and a key-update row from the source key
                                // to the destination key is added as well.
                                if (isPkDelete)
                                {
                                    // Handle delete row in destination and pk rewrite in destination
                                    var rowToBeDeleted = destinationTable.Rows.Find(newSourcePrimaryKey.ValuesToObjectArray());
                                    result.DestinationDeleteData.ImportRow(rowToBeDeleted);

                                    var original = result.DestinationPkUpdateData.NewRow();
                                    original = _helperService.PopulatePrimaryKeyChangesDataRow(newSourcePrimaryKey, newDestinationPrimaryKey, original);
                                    result.DestinationPkUpdateData.Rows.Add(original);
                                }

                                // The source row is copied unchanged, still carrying the source's
                                // key.
                                result.DestinationUpdateData.ImportRow(sourceRow);
                            }
                            else if (destinationPkRewritten)
                            {
                                // Only the destination renamed the key. The source gets a
                                // key-update row built from the destination key and then the
                                // source key. The destination update is a copy of the source row
                                // with its key columns set to the destination key, so it matches
                                // the row there. A source row with Id 4 that the destination knows
                                // as Id 6 yields an update carrying Id 6.
                                var original = result.SourcePkUpdateData.NewRow();
                                original = _helperService.PopulatePrimaryKeyChangesDataRow(newDestinationPrimaryKey, newSourcePrimaryKey, original);
                                result.SourcePkUpdateData.Rows.Add(original);
                                var updatedRow = result.DestinationUpdateData.NewRow();
                                foreach (DataColumn column in sourceTable.Columns)
                                {
                                    updatedRow[column.ColumnName] = sourceRow[column.ColumnName];
                                }

                                foreach (var pkCol in primaryKeyDefinition.Definition.Values)
                                {
                                    updatedRow[pkCol.ColumnName] = newDestinationPrimaryKey.Values[pkCol.ColumnName];
                                }

                                result.DestinationUpdateData.Rows.Add(updatedRow);
                            }
                            else
                            {
                                // Neither side renamed the key, so the source row overwrites the
                                // destination row under the same key.
                                result.DestinationUpdateData.ImportRow(sourceRow);
                            }
                        }
                        else
                        {
                            // The destination row is newer, so its data flows back to the source;
                            // a warning is added if the source row also changed in this window.
                            if (sourceRowChangedInCurrentCycle)
                            {
                                // Conflict happened, destination wins
                                if (!result.TransferWarnings.ContainsKey(newSourcePrimaryKeyId))
                                {
                                    result.TransferWarnings.Add(newSourcePrimaryKeyId, new List<SyncTransferLogData>());
                                }
                                result.TransferWarnings[newSourcePrimaryKeyId].Add(
                                    new SyncTransferLogData
                                    {
                                        Created = DateTime.Now,
                                        Data = newSourcePrimaryKeyId,
                                        Exception = null,
                                        Id = 0,
                                        Message = "Source row changed in the same sync cycle.",
                                        TableName = tableName,
                                        LogType = TransferLogType.Warning.ToString()
                                    });
                            }
                            // The destination renamed the key. If the source also renamed it to a
                            // different key, a source key-update row built from the destination
                            // key and then the source key is added, and a SwitchWarning is logged
                            // under the destination ID.
                            if (destinationPkRewritten)
                            {
                                if (sourcePkRewritten && newSourcePrimaryKeyId != newDestinationPrimaryKeyId)
                                {
                                    var original = result.SourcePkUpdateData.NewRow();
                                    original = _helperService.PopulatePrimaryKeyChangesDataRow(newDestinationPrimaryKey, newSourcePrimaryKey, original);
                                    result.SourcePkUpdateData.Rows.Add(original);

                                    // Log Integrity Case 7 - Switch
                                    if (!result.TransferWarnings.ContainsKey(newDestinationPrimaryKeyId))
                                    {
                                        result.TransferWarnings.Add(newDestinationPrimaryKeyId, new List<SyncTransferLogData>());
                                    }
                                    result.TransferWarnings[newDestinationPrimaryKeyId].Add(
                                        new SyncTransferLogData
                                        {
                                            Created = DateTime.Now,
                                            Data = "{\"direction\":\"DESTINATION_TO_SOURCE\",\"newKey\":" + newDestinationPrimaryKeyId + "," + "\"rewrittenKey\":" + newSourcePrimaryKeyId + "}",
                                            Exception = null,
                                            Id = 0,
                                            Message = "Source primary key changed in the same sync cycle.",
                                            TableName = tableName,
                                            LogType = TransferLogType.SwitchWarning.ToString()
                                        });
                                }

                                if (sourcePkRewritten)
                                {
                                    // Both sides renamed the key and the source delete is part of
                                    // a swap. The destination row under the key the destination
                                    // map gives for the source ID is queued for deletion. Both
                                    // lookups use the indexer, so a missing entry throws
                                    // KeyNotFoundException.
                                    if (isPkDelete)
                                    {
                                        // This source row is to be deleted - check out that deleted row from destination
                                        // Check out the pk rewritten corresponding destination row from destination (we check out from the destination as we need the complete row data)
                                        var existingDestinationPrimaryKey = destinationPrimaryKeys[destinationPkChanges[newSourcePrimaryKeyId]];
                                        var destinationCheckoutRow = destinationTable.Rows.Find(existingDestinationPrimaryKey.ValuesToObjectArray());
                                        result.DestinationDeleteData.ImportRow(destinationCheckoutRow);
                                        if (!result.TransferWarnings.ContainsKey(newDestinationPrimaryKeyId))
                                        {
                                            result.TransferWarnings.Add(newDestinationPrimaryKeyId, new List<SyncTransferLogData>());
                                        }
                                        result.TransferWarnings[newDestinationPrimaryKeyId].Add(
                                        new SyncTransferLogData()
                                        {
                                            Created = DateTime.Now,
                                            Data = "{\"direction\":\"SOURCE_TO_DESTINATION\",\"newKey&deletedKey\":" + newSourcePrimaryKeyId + "," + "\"switchedKey\":" + rewrittenPrimaryKeyId + "}",
                                            Exception = null,
                                            Id = 0,
                                            Message = "Delete and switch.",
                                            TableName = tableName,
                                            LogType = TransferLogType.DeleteAndSwitchWarning.ToString()
                                        });
                                    }
                                }
                                // The destination row, with the destination's key, is written over
                                // the source row.
                                result.SourceUpdateData.ImportRow(destinationRow);
                            }
                            else if (sourcePkRewritten)
                            {
                                // Only the source renamed the key. The destination gets a
                                // key-update row built from the source key and then the
                                // destination key. The source update copies the destination row's
                                // columns that also exist in the source schema and sets the key
                                // columns back to the source key.
                                var original = result.DestinationPkUpdateData.NewRow();
                                original = _helperService.PopulatePrimaryKeyChangesDataRow(newSourcePrimaryKey, newDestinationPrimaryKey, original);
                                result.DestinationPkUpdateData.Rows.Add(original);

                                var updatedRow = result.SourceUpdateData.NewRow();
                                foreach (DataColumn column in destinationTable.Columns)
                                {
                                    if (updatedRow.Table.Columns.Contains(column.ColumnName))
                                    {
                                        updatedRow[column.ColumnName] = destinationRow[column.ColumnName];
                                    }
                                }

                                foreach (var pkCol in primaryKeyDefinition.Definition.Values)
                                {
                                    updatedRow[pkCol.ColumnName] = newSourcePrimaryKey.Values[pkCol.ColumnName];
                                }

                                // In a key swap, the destination row found under the translated
                                // key is also queued for deletion.
                                if (isPkDelete)
                                {
                                    result.DestinationDeleteData.ImportRow(destinationRow);
                                }

                                result.SourceUpdateData.Rows.Add(updatedRow);
                            }
                            else
                            {
                                // Neither side renamed the key, so the destination row overwrites
                                // the source row under the same key.
                                result.SourceUpdateData.ImportRow(destinationRow);
                            }
                        }
                    }
                }
            }

            // Every table is guaranteed to be non-null, because the caller reads Rows.Count on
            // each one without checking.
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
    }
}
