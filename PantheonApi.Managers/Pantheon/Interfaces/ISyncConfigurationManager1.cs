/*
 * Declares the configuration and bookkeeping operations of a synchronization run. It covers
 * checking a database connection and listing databases and document types from server credentials,
 * reading per-device settings such as datalink, doc type, table filters and table sync
 * configuration, and handling schema hashes and the database version. StartSynchronizationCycle
 * returns a string, and FinishSynchronizationCycle takes a string syncCycleId with an optional
 * data value that defaults to null.
 */
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonSync.Common.Enumerations;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon.Interfaces
{
    public interface ISyncConfigurationManager1
    {
        CentralDatabaseConfigurationData CheckDatabaseAvailability(string serverName, string initialCatalog, string username, string password);
        Task FinishSynchronizationCycle(string syncCycleId, SyncCycleStatusEnum cycleStatus, string data = null);
        Task<IEnumerable<DatabaseMetadata>> GetDatabases(string serverName, string username, string password);
        Task<DatabaseSchemaHash> GetDatabaseSchemaHash(string databaseVersion);
        Task<string> GetDatabaseVersion();
        Task<PantheonDatalinkData> GetDatalink(int deviceId);
        Task<LastSynchronizationStatusData> GetDeviceLastSynchronizationStatusData(int deviceId);
        Task<string> GetDocTypeByDeviceId(int deviceId);
        Task<IEnumerable<DocumentTypeMetadata>> GetDocTypes(string serverName, string initialCatalog, string username, string password);
        Task<IEnumerable<ForeignKeyData>> GetForeignKeysForDependencyLinks(IEnumerable<DependencyLinkData> dependencyLinks);
        Task<TableFilters> GetTableFilters(int deviceId);
        Task<TablesSyncConfiguration> GetTablesSynchronizationConfiguration(int deviceId);
        Task InsertDatabaseSchemaHash(DatabaseSchemaHash schemaHash);
        Task<string> StartSynchronizationCycle(SyncCycleData syncCycleData);
    }
}
