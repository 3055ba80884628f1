using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.PantheonRepositories.Interfaces
{
    public interface IPantheonSyncConfigurationRepository
    {
        Task<string> GetDatabaseVersion();
        Task<tPA_SyncDatabaseSchemaHash> GetDatabaseSchemaHashByDatabaseVersion(string databaseVersion);
        Task InsertDatabaseSchemaHash(tPA_SyncDatabaseSchemaHash schemaHash);
        Task<IEnumerable<ForeignKeyData>> GetForeignKeysForDependencyLinks(IEnumerable<DependencyLinkData> dependencyLinks);
        Task<tPA_SyncTableFilters> GetTableFilters(int deviceId);
        Task<IEnumerable<tPA_SetDocType_Base_Db>> DocumentTypes();
        Task<tPA_SyncData> GetLastSynchronizationStatusData();
        Task<IEnumerable<tPA_SyncTableConfiguration>> GetTablesSyncConfiguration(int deviceId);
        Task<IEnumerable<tPA_SyncTableConfiguration>> GetSegmentTablesSyncConfiguration(int deviceId, int scheduleId);
        Task<string> InsertSyncCycle(tPA_SyncCycle syncCycle);
        Task FinishSyncCycle(tPA_SyncCycle syncCycle);
        Task<tPA_SyncBuild> GetLastVersion();
        Task<PantheonDatalinkData> GetDatalink(int deviceId);
    }
}
