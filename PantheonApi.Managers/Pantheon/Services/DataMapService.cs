/*
 * Pairs each local row's unique id with the id of the central row that has the same primary key
 * values, and stores those pairs as an identity map. InitializeDataMap walks the configured
 * tables, skips those the helper service excludes, and calls GetMappedData for each. When pairs
 * are found, it hands them to the identity map repository. GetMappedData reads key values for one
 * table and time window from both the local and the remote repository, tags every row with a
 * composite key text, and joins the two sets on that text into the empty map table the helper
 * service supplies.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Common;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonApi.Managers.Helpers;
using PantheonApi.Managers.Pantheon.Interfaces;

namespace PantheonApi.Managers.Pantheon.Services
{
    public class DataMapService : IDataMapService
    {
        private readonly IPantheonDataRepository _localDataRepository;
        private readonly IPantheonRemoteDataRepository _remoteDataRepository;
        private readonly IIdentityMapRepository _identityMapRepository;
        private readonly IHelperService _helperService;
        private readonly AppConfig _appConfig;

        public DataMapService(IPantheonDataRepository localDataRepository, IPantheonRemoteDataRepository remoteDataRepository, IIdentityMapRepository identityMapRepository, IHelperService helperService, AppConfig appConfig)
        {
            _localDataRepository = localDataRepository;
            _remoteDataRepository = remoteDataRepository;
            _identityMapRepository = identityMapRepository;
            _helperService = helperService;
            _appConfig = appConfig;
        }
        /// <summary>
        /// Tables are handled one after another in configuration order, and each lookup and insert
        /// is awaited before the next table starts. An exception from either call stops the
        /// remaining tables, because the loop has no catch.
        /// </summary>
        public async Task InitializeDataMap(DateTimeOffset from, DateTimeOffset to, TablesSyncConfiguration centralTablesSynchronizationConfiguration)
        {
            foreach (TableSyncConfiguration tableSyncConfiguration in centralTablesSynchronizationConfiguration.TablesConfiguration)
            {
                var tableName = tableSyncConfiguration.TableName;

                if (_helperService.SkipTables(tableName))
                    continue;

                // This device id comes from the table configuration and tags only the log entries
                // here; GetMappedData logs under the configured local device id instead.
                var deviceID = tableSyncConfiguration.DeviceId.ToString();



                SyncHelper.Log("Trace", $"MAPPING: {tableName} STARTED", tableName, deviceID);

                // When either key read fails, GetMappedData logs an error and returns an empty
                // table, so that case also ends in the NO CHANGE log below.
                var identityMapTable = await GetMappedData(tableName, tableSyncConfiguration.PrimaryKeyDefinition, from, to);
                if (identityMapTable.Rows.Count > 0)
                {
                    SyncHelper.Log("Trace", $"MAPPING: {tableName} MAPPING", tableName, deviceID);
                    await _identityMapRepository.InsertIdentityMap(identityMapTable, tableName);
                    SyncHelper.Log("Trace", $"MAPPING: {tableName} FINISHED", tableName, deviceID);
                }
                else
                {
                    SyncHelper.Log("Trace", $"MAPPING: {tableName} NO CHANGE, FINISHED", tableName, deviceID);
                }

            }
        }

        /// <summary>
        /// Passes straight through to the helper service, so the list of skipped tables lives
        /// there.
        /// </summary>
        public bool SkipTables(string tableName)
        {
            return _helperService.SkipTables(tableName);
        }

        // The local rows of the table matched to the central rows with the same primary key (acTableName, anLocalAnQId, anCentralAnQId).
        public async Task<DataTable> GetMappedData(string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DateTimeOffset from, DateTimeOffset to)
        {
            string keyIdColumnName = "trmap_KeyId";
            var deviceID = _appConfig.LocalDeviceId.ToString();
            // This column bounds the from/to window: adTime for tHE_MoveFiscalPrints, adTimeIns
            // for every other table.
            var timeColumnName = tableName == "tHE_MoveFiscalPrints" ? "adTime" : "adTimeIns";
            // This column is read as each row's unique id and copied into the map: anUserIns for
            // tPA_SysParam, anQId otherwise.
            var cUniqueFieldName = tableName == "tPA_SysParam" ? "anUserIns" : "anQId";

            // Get local data
            DataSet localPkValues = await _localDataRepository.GetKeyValues(
                isLocal: true,
                tableName: tableName,
                cUniqueFieldName: cUniqueFieldName,
                timeColumnName: timeColumnName,
                primaryKeyDefinition: primaryKeyDefinition,
                from: from,
                to: to);

            // A null result stops the method before the central read, and the caller gets an empty
            // map table rather than null.
            if (localPkValues == null)
            {
                SyncHelper.Log("Error", "Failed to get local PK values.", tableName, deviceID);
                return _helperService.CreateIdentityMapTable();
            }

            // Get central data
            DataSet centralPkValues = await _remoteDataRepository.GetKeyValues(
                isLocal: false,
                tableName: tableName,
                cUniqueFieldName: cUniqueFieldName,
                timeColumnName: timeColumnName,
                primaryKeyDefinition: primaryKeyDefinition,
                from: from,
                to: to,
                docType: _appConfig.LocalDocType);

            if (centralPkValues == null)
            {
                SyncHelper.Log("Error", "Failed to get central PK values.", tableName, deviceID);
                return _helperService.CreateIdentityMapTable();
            }

            //  ------------- HANDLE LOCAL DATA -------------
            localPkValues.Tables[0].Columns.Add(keyIdColumnName, typeof(string));
            // Both result tables get a string column that holds each row's composite key text. The
            // text is computed the same way on each side, so equal keys give equal text.
            centralPkValues.Tables[0].Columns.Add(keyIdColumnName, typeof(string));

            foreach (DataRow localDataRow in localPkValues.Tables[0].Rows)
            {
                // A new key object for each row, bound to the table's key definition, collects the
                // value of every key column from that row.
                var keyObject = new PrimaryKeyData(primaryKeyDefinition.PrimaryKeyType);
                keyObject.SetDefinition(primaryKeyDefinition);

                foreach (var columnDefinition in primaryKeyDefinition.Definition.Values)
                {
                    keyObject.AddValue(columnDefinition.ColumnName, localDataRow[columnDefinition.ColumnName]);
                }

                // Entries are sorted by column name before being joined with commas, so the text
                // does not depend on the order in which the definition lists its columns.
                var keyIdValue = String.Join(",", keyObject.Values.OrderBy(kv => kv.Key));
                localDataRow[keyIdColumnName] = keyIdValue;
            }

            // Must build its key text exactly like the local loop above; any difference would make
            // Rows.Find below miss rows that correspond.
            foreach (DataRow centralDataRow in centralPkValues.Tables[0].Rows)
            {
                var keyObject = new PrimaryKeyData(primaryKeyDefinition.PrimaryKeyType);
                keyObject.SetDefinition(primaryKeyDefinition);

                foreach (var columnDefinition in primaryKeyDefinition.Definition.Values)
                {
                    keyObject.AddValue(columnDefinition.ColumnName, centralDataRow[columnDefinition.ColumnName]);
                }

                var keyIdValue = String.Join(",", keyObject.Values.OrderBy(kv => kv.Key));
                centralDataRow[keyIdColumnName] = keyIdValue;
            }

            try
            {
                // Setting PrimaryKey adds a uniqueness constraint, so duplicate key texts make
                // this assignment throw. The exception is logged and not rethrown.
                localPkValues.Tables[0].PrimaryKey = new DataColumn[]
                {
                    localPkValues.Tables[0].Columns[keyIdColumnName]
                };

            }
            catch (Exception ex)
            {
                var logMessage = $"Error setting primary key for local table {"Exception: " + ex.Message}";
                SyncHelper.Log("Error", logMessage, tableName, deviceID, ex.ToString());
            }

            try
            {
                centralPkValues.Tables[0].PrimaryKey = new DataColumn[]
                {
                    centralPkValues.Tables[0].Columns[keyIdColumnName]
                };

            }
            catch (Exception ex)
            {
                var logMessage = $"Error setting primary key for central table {"Exception: " + ex.Message}";
                SyncHelper.Log("Error", logMessage, tableName, deviceID, ex.ToString());
            }

            var identityMapTable = _helperService.CreateIdentityMapTable();

            foreach (DataRow localDataRow in localPkValues.Tables[0].Rows)
            {
                var keyIdValue = localDataRow[keyIdColumnName];

                // Find the key in the central table by its primary key
                DataRow centralDataRow = centralPkValues.Tables[0].Rows.Find(keyIdValue);
                // Local rows with no central row of the same key text add nothing, and central
                // rows with no local counterpart are never visited.
                if (centralDataRow != null)
                {
                    var newMapRow = identityMapTable.NewRow();
                    newMapRow["acTableName"] = tableName;
                    // Unboxing needs the exact stored type: the local id must be held as int,
                    // while the central one is unboxed as long and then narrowed to int.
                    newMapRow["anLocalAnQId"] = (int)localDataRow[cUniqueFieldName];
                    newMapRow["anCentralAnQId"] = (int)(long)centralDataRow[cUniqueFieldName];
                    identityMapTable.Rows.Add(newMapRow);
                }
            }
            return identityMapTable;
        }
    }
}
