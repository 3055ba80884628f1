/*
 * Turns synchronization configuration records from the repository into contract objects for the
 * sync service: schema hashes, table filters, document types, per-table sync settings, sync
 * cycles, build number and datalink. Table configuration rows hold packed text (JSON arrays for
 * primary keys and cyclic or recursive references, comma-separated linked tables, enum names for
 * direction). GenerateTableSyncConfigurationModel and its private helpers parse that text into
 * typed models. Load failures are reported through AddError on the returned object rather than
 * thrown. A cycle is opened with StartSynchronizationCycle, which returns its id, and closed with
 * FinishSynchronizationCycle under that id.
 */
using MoreLinq;
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonApi.Managers.Pantheon;
using PantheonApi.Managers.Pantheon.Interfaces;
using PantheonSync.Common;
using PantheonSync.Common.Configuration;
using PantheonSync.Common.Enumerations;
using PantheonSync.Common.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace PantheonApi.Managers.Pantheon
{
	public class SyncConfigurationManager : PantheonApi.Contracts.ISyncConfigurationManager
	{
		#region Private members 

		private readonly IPantheonSyncConfigurationRepository _syncConfigurationRepository;

		/// <summary>
		/// Shape of one item in the JSON array stored in a table's cyclic column update
		/// configuration; the property names must match the JSON keys.
		/// </summary>
		private class CyclicRefColumnData
		{
			public string cycColumnName { get; set; }
			public string cycRefTable { get; set; }
			public string defaultColumnKeyValue { get; set; }
		}

		/// <summary>
		/// Shape of one item in the JSON array stored in a table's recursive column update
		/// configuration.
		/// </summary>
		private class RecursiveRefColumnData
		{
			public string recColumnName { get; set; }
			public string defaultColumnKeyValue { get; set; }
		}

		#endregion 


		#region Public Methods 

		public SyncConfigurationManager(
			IPantheonSyncConfigurationRepository pantheonSyncConfigurationRepository)
		{
			_syncConfigurationRepository = pantheonSyncConfigurationRepository;
		}

		public async Task<string> GetDatabaseVersion()
		{
			return await _syncConfigurationRepository.GetDatabaseVersion();
		}
		
		/// <summary>
		/// Returns null when the repository finds no hash row for the version; otherwise copies the
		/// id, version and hash value into the contract.
		/// </summary>
		public async Task<DatabaseSchemaHash> GetDatabaseSchemaHash(string databaseVersion)
		{
			var dbSchemaHash = await _syncConfigurationRepository.GetDatabaseSchemaHashByDatabaseVersion(databaseVersion);
			if (dbSchemaHash != null)
			{
				var returnedSchemaHash = new DatabaseSchemaHash()
				{
					DatabaseVersion = dbSchemaHash.acDatabaseVersion,
					Id = dbSchemaHash.anQId,					
					SchemaHashValue = dbSchemaHash.acDatabaseSchemaHash
				};
				return returnedSchemaHash;
			}
			return null;
		}

		/// <summary>
		/// The contract's Id is not copied, so the inserted entity carries only the version and
		/// hash text.
		/// </summary>
		public async Task InsertDatabaseSchemaHash(DatabaseSchemaHash schemaHash)
		{
			var dbEntity = new tPA_SyncDatabaseSchemaHash
			{
				acDatabaseSchemaHash = schemaHash.SchemaHashValue,
				acDatabaseVersion = schemaHash.DatabaseVersion
			};
			await _syncConfigurationRepository.InsertDatabaseSchemaHash(dbEntity);
		}
		
		public async Task<IEnumerable<ForeignKeyData>> GetForeignKeysForDependencyLinks(IEnumerable<DependencyLinkData> dependencyLinks)
		{
			var foreignKeys = new List<ForeignKeyData>();
			if (!dependencyLinks.Any())
			{
				return foreignKeys;
			}

			// A batch size of 1 makes each dependency link its own segment, so the repository is
			// queried once per link and the results are concatenated in input order.
			var segmentedDependencyLinks = MoreEnumerable.Batch(dependencyLinks, 1).ToList();
			foreach (var segment in segmentedDependencyLinks)
			{
				var foreignKeyData = await _syncConfigurationRepository.GetForeignKeysForDependencyLinks(segment);
				foreignKeys.AddRange(foreignKeyData);
			}

			return foreignKeys;
		}

		public async Task<TableFilters> GetTableFilters(int deviceId)
		{
			var dbTableFilters = await _syncConfigurationRepository.GetTableFilters(deviceId);
			var tableFilters = new TableFilters();
			// A null result yields an empty TableFilters carrying a "DataLink" error instead of
			// throwing.
			if (dbTableFilters == null)
			{
				tableFilters.AddError("DataLink", "Unable to load datalink.");
			}
			else
			{
				var columnFilters = new List<ColumnValueFilterData>();
				var referencedTableFilters = new List<ReferencedTableFilterData>();
				foreach (var columnFilterData in dbTableFilters.ColumnValueFilterData)
				{
					// Case-insensitive parse of the stored type name; an unknown name throws here
					// and is not caught in this method.
					ColumnFilterType filterType = (ColumnFilterType)Enum.Parse(typeof(ColumnFilterType), columnFilterData.acType, true);
					object value = null;

					// String values pass through as text, Date and Number values are parsed (a
					// non-integer number string throws), and any other filter type leaves Value
					// null.
					switch (filterType)
					{
						case ColumnFilterType.String:
							value = columnFilterData.acValue;
							break;
						case ColumnFilterType.Date:
							value = DateTime.Parse(columnFilterData.acValue);
							break;
						case ColumnFilterType.Number:
							value = int.Parse(columnFilterData.acValue);
							break;
					}

					columnFilters.Add(new ColumnValueFilterData()
					{
						Criteria = columnFilterData.acCriteria,
						DocType = columnFilterData.acDocType,
						FilterId = columnFilterData.anQId,
						SourceColumnName = columnFilterData.acSourceColumnName,
						SourceTableName = columnFilterData.acSourceTableName,
						Type = filterType,
						Value = value
					});
				}

				foreach (var referenceTableFilterData in dbTableFilters.ReferencedTableFilterData)
				{
					referencedTableFilters.Add(new ReferencedTableFilterData()
					{
						FilterId = referenceTableFilterData.anQId,
						ReferencedTableColumnName = referenceTableFilterData.acReferencedColumnName,
						ReferencedTableName = referenceTableFilterData.acReferencedTableName,
						SourceColumnName = referenceTableFilterData.acSourceColumnName,
						SourceTableName = referenceTableFilterData.acSourceTableName,
						Condition = referenceTableFilterData.acCondition,
						DocTypeColumnName = referenceTableFilterData.acReferencedDocTypeColumnName
					});
				}

				tableFilters.ColumnValueFilters = columnFilters;
				tableFilters.ReferencedTableFilters = referencedTableFilters;
			}

			return tableFilters;
		}

		public async Task<IEnumerable<DocumentTypeMetadata>> GetDocTypes()
		{
			var dbDocTypes = await _syncConfigurationRepository.DocumentTypes();
			var docTypes = dbDocTypes.Select(docType => new DocumentTypeMetadata
			{
				DocType = docType.acDocType,
				Name = docType.acName
			});
			return docTypes;
		}

		public async Task<LastSynchronizationStatusData> GetDeviceLastSynchronizationStatusData()
		{
			var lastSyncStatus = await _syncConfigurationRepository.GetLastSynchronizationStatusData();
			var response = new LastSynchronizationStatusData();
			// Errors nest: a missing status object and missing table configuration each produce
			// their own error key, and the later fields stay unset.
			if (lastSyncStatus == null)
			{
				response.AddError("LastSyncStatus", "Unable to load last synchronization status.");
			}
			else
			{
				if (lastSyncStatus.TablesConfiguration == null)
				{
					response.AddError("LastSyncStatus.TablesConfiguration", "Unable to load tables configuration.");
				}
				else
				{
					// With no successful cycle on record, both bounds fall back to the default
					// synchronization start time and the status is reported as Failed.
					if (lastSyncStatus.LastSuccessfulSyncCycle == null)
					{
						response.StartOfLastSuccessfulSynchronizationCycle = DefaultSynchronizationValues.SYNCHRONIZATION_START_TIME;
						response.EndOfLastSuccessfulSynchronizationCycle = DefaultSynchronizationValues.SYNCHRONIZATION_START_TIME;
						response.LastSynchronizationStatus = SyncCycleStatusEnum.Failed.ToString();
					}
					else
					{
						response.StartOfLastSuccessfulSynchronizationCycle = lastSyncStatus.LastSuccessfulSyncCycle.adFromParameter;
						response.EndOfLastSuccessfulSynchronizationCycle = lastSyncStatus.LastSuccessfulSyncCycle.adToParameter;
						// Start and end come from the last successful cycle's parameters, but the
						// status comes from the most recent cycle, which may be a different,
						// failed one.
						response.LastSynchronizationStatus = lastSyncStatus.LastSyncCycle.acStatus;
					}

					// Select is deferred, so each row is parsed only when the caller enumerates
					// TablesConfiguration, and parse exceptions surface there rather than inside
					// this method.
					response.TablesConfiguration = lastSyncStatus.TablesConfiguration.Select(dbTableConfiguration => GenerateTableSyncConfigurationModel(dbTableConfiguration));
				}
			}

			return response;
		}

		#endregion 

		#region Private Methods 

		/// <summary>
		/// Maps the type names used in primary key JSON, case-insensitively; for example "varchar"
		/// gives VarChar. Any other name throws ArgumentException, which the table configuration
		/// methods catch and report.
		/// </summary>
		private SqlDbType _stringToSqlDbType(string dbTypeString)
		{
			switch (dbTypeString.ToUpper())
			{
				case "INT":
					return SqlDbType.Int;
				case "CHAR":
					return SqlDbType.Char;
				case "VARCHAR":
					return SqlDbType.VarChar;
				case "DATETIME":
					return SqlDbType.DateTime;
				default:
					throw new ArgumentException($"Unknown Database type string: {dbTypeString}");
			}
		}

		private PrimaryKeyDefinitionData _generatePrimaryKeyDefinitionFromString(string primaryKeyDefinitionString)
		{
			// Blank text or a single "-" means no key is defined and yields null.
			if (!string.IsNullOrWhiteSpace(primaryKeyDefinitionString) && primaryKeyDefinitionString != "-")
			{
				// Expects a JSON array of column entries, each with column, type and length; the
				// helper derives the key type from the whole list before the columns are added.
				var pkJsonData = new JavaScriptSerializer().Deserialize<List<PrimaryKeyDefinitionJsonData>>(primaryKeyDefinitionString);
				var pkDefinition = new PrimaryKeyDefinitionData(PrimaryKeyHelper.GetPrimaryKeyType(pkJsonData));
				foreach (var pkColumnJsonData in pkJsonData)
				{
					// Length is stored as text and parsed as an integer, so a non-numeric length
					// throws a FormatException.
					var columnDefinition = PrimaryKeyColumnDefinitionGenerator.GetDefinition(pkColumnJsonData.column, _stringToSqlDbType(pkColumnJsonData.type), int.Parse(pkColumnJsonData.length));
					pkDefinition.AddColumnDefinition(columnDefinition);
				}

				return pkDefinition;
			}
			else
				return null;
		}

		private List<string> _generateLinkedTablesListFromString(string linkedTablesListString)
		{
			var linkedTablesList = new List<string>();
			// Splits on commas, drops empty entries and trims each part; for example "A, B,,C "
			// becomes ["A", "B", "C"]. Blank input gives an empty list, never null.
			if (!string.IsNullOrWhiteSpace(linkedTablesListString))
				linkedTablesList =
					linkedTablesListString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
						.Select(stringPart => stringPart.Trim()).ToList();
			return linkedTablesList;
		}

		/// <summary>
		/// Blank input gives an empty list; otherwise each JSON item becomes one cyclic reference
		/// with its column, referenced table and default foreign key value.
		/// </summary>
		private List<CyclicReferenceData> GenerateCyclicReferencesFromString(
			string cyclicReferencesString)
		{
			var cycRefList = new List<CyclicReferenceData>();
			if (!string.IsNullOrWhiteSpace(cyclicReferencesString))
			{
				var serializer = new JavaScriptSerializer();
				var cyclicReferencesArray = serializer.Deserialize<CyclicRefColumnData[]>(cyclicReferencesString);
				cycRefList =
					cyclicReferencesArray.Select(
						cycRefData =>
							new CyclicReferenceData
							{
								CyclicColumnName = cycRefData.cycColumnName,
								ReferencedTableName = cycRefData.cycRefTable,
								DefaultForeignKeyValue = cycRefData.defaultColumnKeyValue
							}).ToList();
			}

			return cycRefList;
		}

		/// <summary>
		/// Same pattern as the cyclic case, without a referenced table: blank input gives an empty
		/// list, and each JSON item becomes one recursive reference.
		/// </summary>
		private List<RecursiveReferenceData> GenerateRecursiveReferencesFromString(
			string recursiveReferencesString)
		{
			var recRefList = new List<RecursiveReferenceData>();
			if (!string.IsNullOrWhiteSpace(recursiveReferencesString))
			{
				var serializer = new JavaScriptSerializer();
				var recursiveReferencesArray = serializer.Deserialize<RecursiveRefColumnData[]>(recursiveReferencesString);
				recRefList =
					recursiveReferencesArray.Select(
						recRefData =>
							new RecursiveReferenceData
							{
								ColumnName = recRefData.recColumnName,
								DefaultForeignKeyValue = recRefData.defaultColumnKeyValue
							}).ToList();
			}

			return recRefList;
		}

		/// <summary>
		/// Builds one table's model by copying scalar columns and parsing the packed text columns;
		/// a null integrity-trigger flag counts as false. Both primary key parses can throw
		/// ArgumentException for an unknown column type.
		/// </summary>
		private TableSyncConfiguration GenerateTableSyncConfigurationModel(tPA_SyncTableConfiguration dbTableConfiguration)
		{
			return new TableSyncConfiguration
			{
				CyclicReferences = GenerateCyclicReferencesFromString(dbTableConfiguration.acCyclicColumnUpdateConfiguration),
				DeviceId = dbTableConfiguration.anDeviceId,
				IsSyncEnabled = dbTableConfiguration.abIsSyncEnabled,
				LastSuccessfulTransferTime = dbTableConfiguration.adLastSuccessfulTransferTime,
				SyncDirection = ParseSyncDirection(dbTableConfiguration.acTransferDirection),
				LinkedTables = _generateLinkedTablesListFromString(dbTableConfiguration.acLinkTables),
				Prerequisites = dbTableConfiguration.acPrerequisites,
				PrimaryKeyChangeTableName = dbTableConfiguration.acPrimaryKeyUpdateTable,
				PrimaryKeyDefinition = _generatePrimaryKeyDefinitionFromString(dbTableConfiguration.acPrimaryKey),
				PrimaryKeyDeleteTableName = dbTableConfiguration.acPrimaryKeyDeleteTable,
				RecursiveReferences = GenerateRecursiveReferencesFromString(dbTableConfiguration.acRecursiveColumnUpdateConfiguration),
				TableId = dbTableConfiguration.anTableId,
				TableName = dbTableConfiguration.acTableName,
				TransferColumns = dbTableConfiguration.acTransferColumns,
				OrdinalCode = dbTableConfiguration.acSyncTableOrderCode,
				DateCompareColumnName = dbTableConfiguration.acTimeColumnName,
				OrderColumnName = dbTableConfiguration.acOrderColumnName,
				AlternativePrimaryKeyDefinition = _generatePrimaryKeyDefinitionFromString(dbTableConfiguration.acAlternativePrimaryKey),
				PrimaryKeyChangeProcedureName = dbTableConfiguration.acPrimaryKeyUpdateProcedureName,
				PrimaryKeyDeleteProcedureName = dbTableConfiguration.acPrimaryKeyDeleteProcedureName,
				DisableIntegrityTriggers = dbTableConfiguration.abDisableIntegrityTriggers ?? false
			};
		}

		/// <summary>
		/// Blank direction text defaults to Push.
		/// </summary>
		private SyncDirection ParseSyncDirection(string transferDirection)
		{
			SyncDirection syncDirection = SyncDirection.Push;
			if (string.IsNullOrWhiteSpace(transferDirection))
			{
				return syncDirection;
			}

			// Case-insensitive; if parsing fails, TryParse sets the result to the enum's default
			// value, not to Push.
			Enum.TryParse(transferDirection, true, out syncDirection);
			return syncDirection;
		}

		/// <summary>
		/// Unlike the status method, this materializes the list with ToList, so an
		/// ArgumentException from an unknown key column type is caught here and reported as an
		/// error instead of escaping.
		/// </summary>
		public async Task<TablesSyncConfiguration> GetTablesSynchronizationConfiguration(
			int deviceId)
		{
			var tablesConfiguration = await _syncConfigurationRepository.GetTablesSyncConfiguration(deviceId);
			var response = new TablesSyncConfiguration();
			if (tablesConfiguration == null)
			{
				response.AddError("TablesSyncConfiguration", "Unable to load tables synchronization configuration.");
			}
			else
			{
				// Only ArgumentException is caught; other parse failures, such as invalid JSON or
				// a non-numeric length, still propagate.
				try
				{
					response.TablesConfiguration = tablesConfiguration.Select(dbTableConfiguration => GenerateTableSyncConfigurationModel(dbTableConfiguration))
						.ToList();
				}
				catch (ArgumentException ex)
				{
					response.AddError("TablesSyncConfiguration", ex.Message);
				}
			}
			return response;
		}

		/// <summary>
		/// Same mapping and error handling as GetTablesSynchronizationConfiguration, but restricted
		/// to the tables of the schedule given in the request.
		/// </summary>
		public async Task<TablesSyncConfiguration> GetSegmentTablesSynchronizationConfiguration(GetTablesConfigurationRequest request)
		{
			var tablesConfiguration = await _syncConfigurationRepository.GetSegmentTablesSyncConfiguration(request.DeviceId, request.ScheduleId);
			var response = new TablesSyncConfiguration();
			if (tablesConfiguration == null)
			{
				response.AddError("TablesSyncConfiguration", "Unable to load tables synchronization configuration.");
			}
			else
			{
				try
				{
					response.TablesConfiguration = tablesConfiguration.Select(dbTableConfiguration => GenerateTableSyncConfigurationModel(dbTableConfiguration))
						.ToList();
				}
				catch (ArgumentException ex)
				{
					response.AddError("TablesSyncConfiguration", ex.Message);
				}
			}
			return response;
		}




		/// <summary>
		/// Builds a cycle record with only id, status, data and end time; the end time is the
		/// server's local time with its offset at the moment of the call.
		/// </summary>
		public async Task FinishSynchronizationCycle(
			string syncCycleId, SyncCycleStatusEnum cycleStatus, string data = null)
		{
			var dbSyncCycle = new tPA_SyncCycle
			{
				acData = data,
				acId = syncCycleId,
				acStatus = cycleStatus.ToString(),
				adEnded = DateTimeOffset.Now
			};
			await _syncConfigurationRepository.FinishSyncCycle(dbSyncCycle);
		}

		/// <summary>
		/// Copies every field of the cycle data into a new record and returns the id reported by
		/// the repository's insert, which is the id FinishSynchronizationCycle expects later.
		/// </summary>
		public async Task<string> StartSynchronizationCycle(
			SyncCycleData syncCycleData)
		{
			var dbSyncCycle = new tPA_SyncCycle
			{
				acData = syncCycleData.Data,
				acId = syncCycleData.Id,
				acStatus = syncCycleData.Status,
				adEnded = syncCycleData.Ended,
				adFromParameter = syncCycleData.FromParameter,
				adStarted = syncCycleData.Started,
				adToParameter = syncCycleData.ToParameter,
				anDeviceId = syncCycleData.DeviceId
			};
			var addedId = await _syncConfigurationRepository.InsertSyncCycle(dbSyncCycle);
			return addedId;
		}

		/// <summary>
		/// Returns only the build number of the latest build record.
		/// </summary>
		public async Task<int> GetLastVersion()
		{
			tPA_SyncBuild lastBuildInformation = await _syncConfigurationRepository.GetLastVersion();
			return lastBuildInformation.anBuildNo;

		}

		/// <summary>
		/// Returns the repository task directly without awaiting it.
		/// </summary>
		public Task<PantheonDatalinkData> GetDatalink(int deviceId)
		{
			return _syncConfigurationRepository.GetDatalink(deviceId);
		}
		#endregion 
	}
}
