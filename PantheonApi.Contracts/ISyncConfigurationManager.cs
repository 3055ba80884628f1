/*
 * Declares the synchronization bookkeeping calls: starting and finishing a cycle, reading the
 * database version and its schema hash, and fetching per-device table configuration, filters,
 * datalink and last status.
 */
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonSync.Common.Enumerations;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PantheonApi.Contracts
{
	/// <summary>
	/// Defines methods for managing Sync Configuration Settings in Pantheon database.
	/// </summary>
	public interface ISyncConfigurationManager
	{
		/// <summary>
		/// The null default for data applies only to calls made through this interface type; a call
		/// made through an implementing class uses that class's own default. syncCycleId has the
		/// same string type that StartSynchronizationCycle returns.
		/// </summary>
		Task FinishSynchronizationCycle(string syncCycleId, SyncCycleStatusEnum cycleStatus, string data = null);

		Task<DatabaseSchemaHash> GetDatabaseSchemaHash(string databaseVersion);

		Task<string> GetDatabaseVersion();

		Task<LastSynchronizationStatusData> GetDeviceLastSynchronizationStatusData();

		Task<IEnumerable<DocumentTypeMetadata>> GetDocTypes();

		Task<IEnumerable<DataContracts.ForeignKeyData>> GetForeignKeysForDependencyLinks(IEnumerable<DataContracts.DependencyLinkData> dependencyLinks);

		Task<TableFilters> GetTableFilters(int deviceId);

		Task<TablesSyncConfiguration> GetTablesSynchronizationConfiguration(int deviceId);

		Task<TablesSyncConfiguration> GetSegmentTablesSynchronizationConfiguration(GetTablesConfigurationRequest request);

		Task InsertDatabaseSchemaHash(DatabaseSchemaHash schemaHash);

		Task<string> StartSynchronizationCycle(SyncCycleData syncCycleData);

		Task<int> GetLastVersion();

		Task<PantheonDatalinkData> GetDatalink(int deviceId);
	}
}
