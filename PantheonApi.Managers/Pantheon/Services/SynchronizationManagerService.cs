/*
 * Runs one synchronization cycle between a local database and a central (remote) one, taking
 * tables from a SynchronizationQueue built from the table configuration. Each enabled entry either
 * syncs row changes or updates cyclic reference columns. For each direction,
 * GenerateSourceTransfer derives a SourceTransfer that fixes which repository is read and which is
 * written, and ITransferDataService does the copy. Two named tables use tracked key changes; every
 * other table uses a select query from the dependency graph, a per-direction PrimaryKeyChange and
 * an identity-map refresh. A failing table is logged and fails the cycle, but later tables still
 * run.
 */
using NLog;
using PantheonApi.Common;
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonApi.Managers.Helpers;
using PantheonApi.Managers.Pantheon.Interfaces;
using PantheonApi.Managers.Pantheon.Models;
using PantheonSync.Common;
using PantheonSync.Common.Enumerations;
using PantheonSync.DependencyGraphGenerator;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon.Services
{
	public class SynchronizationManagerService : ISynchronizationManagerService
	{

		private readonly AppConfig _config;
		private readonly IPantheonDataRepository _localDataRepository;
		/// <summary>
		/// The central side: it is the destination when local changes are pushed and the source
		/// when central changes are pulled.
		/// </summary>
		private readonly IPantheonRemoteDataRepository _remoteDataRepository;
		/// <summary>
		/// Written only by SetDataMapForTable, after each direction of a mapped-table sync.
		/// </summary>
		private readonly IIdentityMapRepository _identityMapRepository;
		private readonly ISyncConfigurationManager _syncConfigurationManager;
		private readonly IDependencyGraphGenerator _dependencyGraphGenerator;
		/// <summary>
		/// Read only by SyncRegularTableChanges, to load tracked key changes.
		/// </summary>
		private readonly IPantheonChangeTrackingRepository _changeTrackingRepository;

		private readonly IDataMapService _dataMapService;
		private readonly ITransferDataService _transferDataService;
		private readonly IPrimaryKeyChangeService _primaryKeyChangeService;


		public SynchronizationManagerService(
			AppConfig config,
			IPantheonDataRepository localDataRepository,
			IPantheonRemoteDataRepository remoteDataRepository, IIdentityMapRepository identityMapRepository,
			ISyncConfigurationManager syncConfigurationManager, IDependencyGraphGenerator dependencyGraphGenerator, IPantheonChangeTrackingRepository changeTrackingRepository,
			IDataMapService dataMapService, ITransferDataService transferDataService, IPrimaryKeyChangeService primaryKeyChangeService)
		{
			_config = config;
			_remoteDataRepository = remoteDataRepository;
			_localDataRepository = localDataRepository;
			_identityMapRepository = identityMapRepository;
			_syncConfigurationManager = syncConfigurationManager;
			_dependencyGraphGenerator = dependencyGraphGenerator;
			_changeTrackingRepository = changeTrackingRepository;

			_dataMapService = dataMapService;
			_transferDataService = transferDataService;
			_primaryKeyChangeService = primaryKeyChangeService;
		}


		/// <summary>
		/// Builds the dependency graph once for the current database version and schema hash, then
		/// handles each queued entry in turn. Returns false if any entry threw and true otherwise,
		/// including when every entry is disabled.
		/// </summary>
		public async Task<bool> SyncChanges(string cycleId, DateTimeOffset from, DateTimeOffset to, TablesSyncConfiguration tablesConfiguration)
		{
			TransferResult transferResult = null;
			var syncSucceeded = true;

			var databaseVersion = await _syncConfigurationManager.GetDatabaseVersion();
			var hash = await _syncConfigurationManager.GetDatabaseSchemaHash(databaseVersion);
			// If no hash record comes back, a null hash value is passed to the generator instead
			// of failing here.
			var graph = await _dependencyGraphGenerator.Generate(databaseVersion, hash?.SchemaHashValue);

			SynchronizationQueue tableQueue = new SynchronizationQueue(tablesConfiguration.TablesConfiguration);

			// Read once from the first queued entry; every log call in the loop uses these values,
			// not the current entry's table or device.
			var tableName = tableQueue.Peek().TableName;
			var clientId = tableQueue.Peek().Configuration.DeviceId.ToString();

			while (tableQueue.Any())
			{
				var processItem = tableQueue.Dequeue();

				// Disabled entries are skipped without logging and do not change syncSucceeded.
				if (!processItem.Configuration.IsSyncEnabled)
					continue;

				try
				{
					var primaryKeyDefinition = processItem.Configuration.PrimaryKeyDefinition;
					// When an alternative key definition is present, it replaces the primary one
					// for every action on this entry.
					if (processItem.Configuration.AlternativePrimaryKeyDefinition != null)
					{
						primaryKeyDefinition = processItem.Configuration.AlternativePrimaryKeyDefinition;
					}

					var tableNameMapped = processItem.Configuration.TableName;
					var columnNames = processItem.Configuration.TransferColumns;
					var dateCompareColumnName = processItem.Configuration.DateCompareColumnName;
					var orderColumnName = processItem.Configuration.OrderColumnName;
					var disableIntegrityTriggers = processItem.Configuration.DisableIntegrityTriggers;

					// An action that matches none of the three branches leaves transferResult as
					// it was, so the log below reports the previous entry's result, or null for
					// the first entry.
					if (processItem.Action == SyncProcessAction.SyncChanges)
					{
						var sourceTransfer = new SourceTransfer()
						{
							From = from,
							To = to,
							TableName = tableNameMapped,
							PrimaryKeyDefinition = primaryKeyDefinition,
							ColumnNames = columnNames,
							DataCompareColumnName = dateCompareColumnName,
							OrderColumnName = orderColumnName,
							DisableIntegrityTriggers = disableIntegrityTriggers
						};

						// Only these two tables take the tracked-key path. The check and the
						// select-query lookup use the queue item's TableName, while the transfer
						// itself uses the configured TableName.
						if (processItem.TableName == "tPA_SyncTransferLog" || processItem.TableName == "tPA_Certificates")
						{
							transferResult = await SyncRegularTableChanges(cycleId, sourceTransfer, processItem.Configuration.SyncDirection);
						}
						else
						{
							transferResult = await SyncMappedTableChangesWithSelectQuery(cycleId, sourceTransfer, processItem.Configuration.SyncDirection, graph.SelectQueriesData[processItem.TableName]);
						}
					}
					else if (processItem.Action == SyncProcessAction.UpdateReferencesFromChildToParent)
					{
						// Reference updates get no change window and no order column, so those
						// keep their default values.
						var sourceTransfer = new SourceTransfer()
						{
							TableName = tableNameMapped,
							ColumnNames = columnNames,
							PrimaryKeyDefinition = primaryKeyDefinition,
							DisableIntegrityTriggers = disableIntegrityTriggers
						};

						// Child-to-parent updates use ParentReference; the parent-to-child branch
						// below uses ChildReference.
						transferResult = await SyncReferenceUpdates(sourceTransfer, ReferenceType.ParentReference);
					}
					else if (processItem.Action == SyncProcessAction.UpdateReferencesFromParentToChild)
					{
						var sourceTransfer = new SourceTransfer()
						{
							TableName = tableNameMapped,
							ColumnNames = columnNames,
							PrimaryKeyDefinition = primaryKeyDefinition,
							DisableIntegrityTriggers = disableIntegrityTriggers
						};

						transferResult = await SyncReferenceUpdates(sourceTransfer, ReferenceType.ChildReference);
					}

					var message = $"SYNC TABLE ENDED: {processItem.Configuration.TableName} - {processItem.Action.ToString()}";
					SyncHelper.Log(LogLevel.Trace, message, tableName, clientId);
					SyncHelper.Log(transferResult, tableName, clientId);
				}
				catch (Exception ex)
				{
					// Logs the message and the full exception text, marks the cycle failed and
					// goes on to the next entry; transferResult keeps its earlier value.
					SyncHelper.Log(LogLevel.Error, ex.Message, tableName, clientId, ex.ToString());
					syncSucceeded = false;
				}

			} // while (tableQueue.Any())

			return syncSucceeded;
		}


		#region Synchronization Helpers

		/// <summary>
		/// Loads key changes for both sides once, then runs whichever of the local-to-central and
		/// central-to-local transfers syncDirection allows. GenerateSourceTransfer swaps the sides
		/// for the second transfer. A skipped direction adds an empty TransferResult to the merge.
		/// </summary>
		private async Task<TransferResult> SyncRegularTableChanges(string cycleId, SourceTransfer sourceTransfer, SyncDirection syncDirection)
		{
			//Step 1: get all the changes
			var primaryKeyChanges = await PrimaryKeyChangeLoaderFactory
				.GetLoader(_changeTrackingRepository, _remoteDataRepository, sourceTransfer.TableName, sourceTransfer.From, sourceTransfer.To, sourceTransfer.PrimaryKeyDefinition)
				.LoadChanges();

			// The key changes loaded above are shared by both directions, so the central-to-local
			// pass does not reload them after the first transfer.
			var localToCentralTransferResult = new TransferResult();
			if (syncDirection == SyncDirection.Both || syncDirection == SyncDirection.LocalToCentralOnly)
			{
				//Step 2: transfer regular source -> destination
				var localToCentralSourceTransfer = GenerateSourceTransfer(sourceTransfer, primaryKeyChanges, false);
				localToCentralTransferResult = await _transferDataService.TransferRegularSourceToDestination(localToCentralSourceTransfer);
			}

			var centralToLocalTransferResult = new TransferResult();
			if (syncDirection == SyncDirection.Both || syncDirection == SyncDirection.CentralToLocalOnly)
			{
				//Step 3: transfer regular destination -> source
				var centralToLocalSourceTransfer = GenerateSourceTransfer(sourceTransfer, primaryKeyChanges, true);
				centralToLocalTransferResult = await _transferDataService.TransferRegularSourceToDestination(centralToLocalSourceTransfer);
			}

			return TransferResult.Merge(localToCentralTransferResult, centralToLocalTransferResult);
		}

		/// <summary>
		/// Each enabled direction builds its own PrimaryKeyChange just before its transfer and
		/// refreshes the identity map right after it. With SyncDirection.Both, the central-to-local
		/// key changes are therefore computed only after the local-to-central transfer and mapping
		/// have finished. No tracked key changes are passed to GenerateSourceTransfer on this path.
		/// </summary>
		private async Task<TransferResult> SyncMappedTableChangesWithSelectQuery(string cycleId, SourceTransfer sourceTransfer, SyncDirection syncDirection, SelectQueryData selectQueryData)
		{
			var localToCentralTransferResult = new TransferResult();
			var centralToLocalTransferResult = new TransferResult();

			// False makes local the source. The same flag goes to the key-change service and to
			// the transfer, so all three agree on the direction.
			bool loadCentral = false;

			SourceTransfer sourceTransferData;
			if (syncDirection == SyncDirection.Both || syncDirection == SyncDirection.LocalToCentralOnly)
			{
				sourceTransferData = GenerateSourceTransfer(sourceTransfer, null, loadCentral);
				var primaryKeyChange = await _primaryKeyChangeService.GeneratePrimaryKeyChange(sourceTransferData, loadCentral);
				localToCentralTransferResult = await _transferDataService.TransferMappedSourceToDestinationWithSelectQuery(sourceTransferData, primaryKeyChange, loadCentral, selectQueryData);
				// Runs after each direction, using the base window, table name and key definition.
				await SetDataMapForTable(sourceTransfer.From, sourceTransfer.To, sourceTransfer.TableName, sourceTransfer.PrimaryKeyDefinition);
			}

			if (syncDirection == SyncDirection.Both || syncDirection == SyncDirection.CentralToLocalOnly)
			{
				//2nd step is to read from central and insert to local
				loadCentral = true;
				sourceTransferData = GenerateSourceTransfer(sourceTransfer, null, loadCentral);
				var primaryKeyChange = await _primaryKeyChangeService.GeneratePrimaryKeyChange(sourceTransferData, loadCentral);
				centralToLocalTransferResult = await _transferDataService.TransferMappedSourceToDestinationWithSelectQuery(sourceTransferData, primaryKeyChange, loadCentral, selectQueryData);
				await SetDataMapForTable(sourceTransfer.From, sourceTransfer.To, sourceTransfer.TableName, sourceTransfer.PrimaryKeyDefinition);
			}

			return TransferResult.Merge(localToCentralTransferResult, centralToLocalTransferResult);
		}

		/// <summary>
		/// Runs both directions, local-to-central first, whatever the table's SyncDirection, which
		/// is not passed in. The null key changes leave every key dictionary on both transfers
		/// null.
		/// </summary>
		private async Task<TransferResult> SyncReferenceUpdates(SourceTransfer sourceTransfer, ReferenceType referenceType)
		{
			var centralToLocal = false;
			var sourceTransferData = GenerateSourceTransfer(sourceTransfer, null, centralToLocal);
			var localToCentralUpdateResult = await _transferDataService.UpdateSourceToDestinationCyclicColumns(sourceTransferData, referenceType);

			centralToLocal = true;
			sourceTransferData = GenerateSourceTransfer(sourceTransfer, null, centralToLocal);
			var destinationToSourceUpdateResult = await _transferDataService.UpdateSourceToDestinationCyclicColumns(sourceTransferData, referenceType);

			return TransferResult.Merge(localToCentralUpdateResult, destinationToSourceUpdateResult);
		}

		/// <summary>
		/// Does nothing for tables the map service excludes. Otherwise it fetches mapped rows for
		/// the window and key definition and, only when at least one row comes back, inserts them
		/// into the identity map under the table name. Its logs use the configured local device id,
		/// not the cycle's client id.
		/// </summary>
		private async Task SetDataMapForTable(DateTimeOffset from, DateTimeOffset to, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition)
		{
			if (_dataMapService.SkipTables(tableName))
			{
				return;
			}

			var localDeviceId = _config.LocalDeviceId.ToString();

			SyncHelper.Log(LogLevel.Trace, $"MAPPING: {tableName} STARTED", tableName, localDeviceId);

			DataTable sourceDataTable = await _dataMapService.GetMappedData(tableName, primaryKeyDefinition, from, to);
			// A null result from GetMappedData would throw here, and the exception would reach the
			// per-table catch in SyncChanges.
			if (sourceDataTable.Rows.Count > 0)
			{

				SyncHelper.Log(LogLevel.Trace, $"MAPPING: {tableName} MAPPING", tableName, localDeviceId);
				await _identityMapRepository.InsertIdentityMap(sourceDataTable, tableName);

				SyncHelper.Log(LogLevel.Trace, $"MAPPING: {tableName} FINISHED", tableName, localDeviceId);
			}
			else
			{
				SyncHelper.Log(LogLevel.Trace, $"MAPPING: {tableName} NO CHANGE, FINISHED", tableName, localDeviceId);
			}
		}

		#endregion


		#region Initialization Helpers

		/// <summary>
		/// Copies the table, columns, compare and order columns, key definition and window from the
		/// base transfer into a new instance. The base is left untouched, so it can seed both
		/// directions. BatchSize is always 1000, whatever the base holds. Local is read and remote
		/// is written unless centralToLocal swaps them.
		/// </summary>
		private SourceTransfer GenerateSourceTransfer(SourceTransfer sourceTransfer,
			RegularPrimaryKeyChanges primaryKeyChanges, bool centralToLocal)
		{
			var transferData = new SourceTransfer()
			{
				TableName = sourceTransfer.TableName,
				ColumnNames = sourceTransfer.ColumnNames,
				DataCompareColumnName = sourceTransfer.DataCompareColumnName,
				OrderColumnName = sourceTransfer.OrderColumnName,
				PrimaryKeyDefinition = sourceTransfer.PrimaryKeyDefinition,
				From = sourceTransfer.From,
				To = sourceTransfer.To,
				BatchSize = 1000,
				DisableIntegrityTriggers = sourceTransfer.DisableIntegrityTriggers,

				//Set source and dest
				SourceRepository = _localDataRepository,
				DestinationRepository = _remoteDataRepository
			};

			if (centralToLocal)
			{
				transferData.SourceRepository = _remoteDataRepository;
				transferData.DestinationRepository = _localDataRepository;
			}

			// When primaryKeyChanges is null, as on the mapped and reference paths, every change
			// and key-value dictionary stays null.
			if (primaryKeyChanges != null)
			{
				var localNewKeys = primaryKeyChanges.GetLocalPrimaryKeyValues();
				var centralNewKeys = primaryKeyChanges.GetCentralPrimaryKeyValues();

				var localDeletedValues = primaryKeyChanges.GetLocalPrimaryKeyDeletes();
				var centralDeletedValues = primaryKeyChanges.GetCentralPrimaryKeyDeletes();

				// Local-to-central pairs the local new-to-old map with the central old-to-new map;
				// the central-to-local branch mirrors both choices.
				var localPkChanges = primaryKeyChanges.LocalPrimaryKeyChanges.NewToOldChanges;
				var centralPkChanges = primaryKeyChanges.CentralPrimaryKeyChanges.OldToNewChanges;

				transferData.SourcePkChanges = localPkChanges;
				transferData.DestinationPkChanges = centralPkChanges;

				transferData.SourcePrimaryKeys = localNewKeys;
				transferData.SourcePrimaryKeyDeletes = localDeletedValues;
				transferData.DestinationPrimaryKeys = centralNewKeys;
				transferData.DestinationPrimaryKeyDeletes = centralDeletedValues;

				// The key sets are swapped along with the repositories, so "Source" always means
				// the side being read.
				if (centralToLocal)
				{
					var centralPkChangesRev = primaryKeyChanges.CentralPrimaryKeyChanges.NewToOldChanges;
					var localPkChangesRev = primaryKeyChanges.LocalPrimaryKeyChanges.OldToNewChanges;

					transferData.SourcePkChanges = centralPkChangesRev;
					transferData.DestinationPkChanges = localPkChangesRev;

					transferData.SourcePrimaryKeys = centralNewKeys;
					transferData.SourcePrimaryKeyDeletes = centralDeletedValues;
					transferData.DestinationPrimaryKeys = localNewKeys;
					transferData.DestinationPrimaryKeyDeletes = localDeletedValues;
				}
			}

			return transferData;
		}

		#endregion
	}
}
