/*
 * Reads and writes device sync configuration and sync bookkeeping in the central database through
 * Dapper. Every public member is a single expression or short method that passes SQL and an
 * anonymous or model parameter object to one of two private helpers, and each helper call opens
 * and disposes its own SqlConnection. The only shared state is the connection string supplied at
 * construction. Lookups that expect one row take FirstOrDefault, so they yield null for classes
 * and 0 for ints when nothing matches.
 */
using Dapper;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonSync.Common.Enumerations;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    // The devices' sync configuration in the central database: tables per device (tPA_SyncTableConfiguration), segment tables,
    // partial-sync filters, sync cycles, schema hashes, builds and datalinks.
    public class SynchronizationConfigurationRepository : IPantheonSyncConfigurationRepository
    {
        /// <summary>
        /// Kept as a constant because GetSegmentTablesSyncConfiguration appends an extra AND
        /// condition to it, which relies on the string ending with the WHERE clause.
        /// </summary>
        private const string _SELECT_TABLES_CONFIGURATION_QUERY = @"
            SELECT * FROM [dbo].[tPA_SyncTableConfiguration] WHERE [anDeviceId] = @deviceId";

        private const string _SELECT_FOREIGN_KEYS_QUERY = @"
            SELECT rc.CONSTRAINT_CATALOG AS ForeignKeyConstraintCatalog, rc.CONSTRAINT_SCHEMA AS ForeignKeyConstraintSchema, rc.CONSTRAINT_NAME AS ForeignKeyConstraintName,
                fk.TABLE_CATALOG AS ForeignKeyTableCatalog, fk.TABLE_SCHEMA AS ForeignKeyTableSchema, fk.TABLE_NAME AS ForeignKeyTableName, fk.COLUMN_NAME AS ForeignKeyColumnName,
                rc.UNIQUE_CONSTRAINT_CATALOG AS PrimaryKeyConstraintCatalog, rc.UNIQUE_CONSTRAINT_SCHEMA AS PrimaryKeyConstraintSchema, rc.UNIQUE_CONSTRAINT_NAME AS PrimaryKeyConstraintName,
                pk.TABLE_CATALOG AS PrimaryKeyTableCatalog, pk.TABLE_SCHEMA AS PrimaryKeyTableSchema, pk.TABLE_NAME AS PrimaryKeyTableName, pk.COLUMN_NAME AS PrimaryKeyColumnName,
                CAST(fk.ORDINAL_POSITION AS VARCHAR(10)) AS OrdinalPosition
            FROM INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS rc
            JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE fk ON fk.CONSTRAINT_NAME = rc.CONSTRAINT_NAME
            JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE pk ON pk.CONSTRAINT_NAME = rc.UNIQUE_CONSTRAINT_NAME AND pk.ORDINAL_POSITION = fk.ORDINAL_POSITION
            WHERE fk.TABLE_NAME = @SourceTableName AND pk.TABLE_NAME = @DestinationTableName";

        private string _connectionString;

        public SynchronizationConfigurationRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// An empty tPA_SysParamSys yields FirstOrDefault's 0, so the result is "0" rather than
        /// null.
        /// </summary>
        public async Task<string> GetDatabaseVersion() =>
            (await _queryAsync<int>("SELECT TOP 1 [anBuildNo] FROM [dbo].[tPA_SysParamSys]")).FirstOrDefault().ToString();

        /// <summary>
        /// When several hashes share a version, the row with the largest anQId wins; null when the
        /// version has none.
        /// </summary>
        public async Task<tPA_SyncDatabaseSchemaHash> GetDatabaseSchemaHashByDatabaseVersion(string databaseVersion) =>
            (await _queryAsync<tPA_SyncDatabaseSchemaHash>("SELECT TOP 1 * FROM [dbo].[tPA_SyncDatabaseSchemaHash] WHERE [acDatabaseVersion] = @databaseVersion ORDER BY [anQId] DESC", new { databaseVersion })).FirstOrDefault();

        public Task InsertDatabaseSchemaHash(tPA_SyncDatabaseSchemaHash schemaHash) =>
            _executeAsync("INSERT INTO [dbo].[tPA_SyncDatabaseSchemaHash] ([acDatabaseVersion], [acDatabaseSchemaHash]) VALUES (@acDatabaseVersion, @acDatabaseSchemaHash)", schemaHash);

        /// <summary>
        /// Starts one foreign-key query per link concurrently, each on its own connection, then
        /// flattens the results into one list; no links gives an empty list.
        /// </summary>
        public async Task<IEnumerable<ForeignKeyData>> GetForeignKeysForDependencyLinks(IEnumerable<DependencyLinkData> dependencyLinks) =>
            (await Task.WhenAll(dependencyLinks.Select(link => _queryAsync<ForeignKeyData>(_SELECT_FOREIGN_KEYS_QUERY, link)))).SelectMany(keys => keys).ToList();

        /// <summary>
        /// Column-value filters are limited to the device and to active rows, while
        /// referenced-table filters are active rows for all devices; the two queries run one after
        /// the other.
        /// </summary>
        public async Task<tPA_SyncTableFilters> GetTableFilters(int deviceId) => new tPA_SyncTableFilters
        {
            ColumnValueFilterData = await _queryAsync<tPA_SyncFilterColumnValue>("SELECT * FROM [dbo].[tPA_SyncFilterColumnValue] WHERE [anDeviceId] = @deviceId AND [abActive] = 1", new { deviceId }),
            ReferencedTableFilterData = await _queryAsync<tPA_SyncFilterReferencedTable>("SELECT * FROM [dbo].[tPA_SyncFilterReferencedTable] WHERE [abActive] = 1")
        };

        public Task<IEnumerable<tPA_SetDocType_Base_Db>> DocumentTypes() =>
            _queryAsync<tPA_SetDocType_Base_Db>("SELECT [acDocType], [acName] FROM [dbo].[tPA_SetDocType]");

        /// <summary>
        /// LastSyncCycle is the newest cycle by adStarted in any status, and
        /// LastSuccessfulSyncCycle is the newest one whose acStatus equals the Finished enum name;
        /// both are null when no cycle qualifies.
        /// </summary>
        public async Task<tPA_SyncData> GetLastSynchronizationStatusData() => new tPA_SyncData
        {
            LastSyncCycle = (await _queryAsync<tPA_SyncCycle>("SELECT TOP 1 * FROM [dbo].[tPA_SyncCycle] ORDER BY [adStarted] DESC")).FirstOrDefault(),
            LastSuccessfulSyncCycle = (await _queryAsync<tPA_SyncCycle>("SELECT TOP 1 * FROM [dbo].[tPA_SyncCycle] WHERE [acStatus] = @status ORDER BY [adStarted] DESC",
                new { status = SyncCycleStatusEnum.Finished.ToString() })).FirstOrDefault(),
            TablesConfiguration = await _queryAsync<tPA_SyncTableConfiguration>("SELECT * FROM [dbo].[tPA_SyncTableConfiguration]")
        };

        public Task<IEnumerable<tPA_SyncTableConfiguration>> GetTablesSyncConfiguration(int deviceId) =>
            _queryAsync<tPA_SyncTableConfiguration>(_SELECT_TABLES_CONFIGURATION_QUERY, new { deviceId });

        /// <summary>
        /// Narrows the device's table configuration to tables listed in tPA_SyncSegmentTable for
        /// the given schedule.
        /// </summary>
        public Task<IEnumerable<tPA_SyncTableConfiguration>> GetSegmentTablesSyncConfiguration(int deviceId, int scheduleId) =>
            _queryAsync<tPA_SyncTableConfiguration>(_SELECT_TABLES_CONFIGURATION_QUERY +
                " AND [anTableId] IN (SELECT [anTableId] FROM [dbo].[tPA_SyncSegmentTable] WHERE [anScheduleId] = @scheduleId)", new { deviceId, scheduleId });

        /// <summary>
        /// The caller must set acId beforehand; the database does not generate it, and the method
        /// returns that same value.
        /// </summary>
        public async Task<string> InsertSyncCycle(tPA_SyncCycle syncCycle)
        {
            await _executeAsync(@"INSERT INTO [dbo].[tPA_SyncCycle] ([acId], [anDeviceId], [adStarted], [adEnded], [adFromParameter], [adToParameter], [acStatus], [acData])
                VALUES (@acId, @anDeviceId, @adStarted, @adEnded, @adFromParameter, @adToParameter, @acStatus, @acData)", syncCycle);
            return syncCycle.acId;
        }

        /// <summary>
        /// Overwrites status, end time and data of the cycle with the matching acId; other columns
        /// keep their inserted values.
        /// </summary>
        public Task FinishSyncCycle(tPA_SyncCycle syncCycle) =>
            _executeAsync("UPDATE [dbo].[tPA_SyncCycle] SET [acStatus] = @acStatus, [adEnded] = @adEnded, [acData] = @acData WHERE [acId] = @acId", syncCycle);

        /// <summary>
        /// Only anBuildNo is selected, so the other members of the returned build stay at their
        /// defaults; null when no build exists.
        /// </summary>
        public async Task<tPA_SyncBuild> GetLastVersion() =>
            (await _queryAsync<tPA_SyncBuild>("SELECT TOP 1 [anBuildNo] FROM [dbo].[tPA_SyncBuild] ORDER BY [anBuildNo] DESC")).FirstOrDefault();

        /// <summary>
        /// The device id is matched against tPA_SyncServer.anQId, and the aliases map the columns
        /// onto PantheonDatalinkData members; null when no server has that id.
        /// </summary>
        public async Task<PantheonDatalinkData> GetDatalink(int deviceId) =>
            (await _queryAsync<PantheonDatalinkData>(@"SELECT [anQId] AS Id, [acDatabaseServer] AS DatabaseServer, [acDatabaseName] AS DatabaseName,
                [acDatabaseUserName] AS DatabaseUserName, [acDatabaseUserPassword] AS DatabaseUserPassword, [abIsSyncEnabled] AS IsSyncEnabled
                FROM [dbo].[tPA_SyncServer] WHERE [anQId] = @deviceId", new { deviceId })).FirstOrDefault();

        /// <summary>
        /// Dapper opens the closed connection itself, and the await inside the using keeps it alive
        /// until the query finishes; results are buffered by default, so enumerating them after
        /// disposal works.
        /// </summary>
        private async Task<IEnumerable<T>> _queryAsync<T>(string query, object parameters = null)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                return await connection.QueryAsync<T>(query, parameters);
            }
        }

        /// <summary>
        /// Same connection handling as _queryAsync, for commands that return no rows.
        /// </summary>
        private async Task _executeAsync(string query, object parameters)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.ExecuteAsync(query, parameters);
            }
        }
    }
}
