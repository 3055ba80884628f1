using System;
using System.Linq;
using System.Threading.Tasks;
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonSync.Common.Enumerations;

namespace PantheonApi.Managers.Helpers
{
    /// <summary>
    /// Loads primary key changes and deletes for tables whose key is one string, one int and one
    /// DateTime column, from both the local change tracking store and the central data repository.
    /// </summary>
    public class PrimaryKeyChangeLoaderCharIntDateTime : PrimaryKeyChangeLoaderBase, IPrimaryKeyChangeLoader
    {
        public PrimaryKeyChangeLoaderCharIntDateTime(IPantheonChangeTrackingRepository localPkChangesRepository,
            IPantheonRemoteDataRepository centralDataRepository, string tableName, DateTimeOffset from, DateTimeOffset to, PrimaryKeyDefinitionData primaryKeyDefinition)
            : base(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition)
        { }

        /// <summary>
        /// Fills maps keyed by each row's anQId, so the identity map, the old key map and the new
        /// key map for one side can be joined by that id. Empty query results leave the matching
        /// maps empty.
        /// </summary>
        public async Task<MappedPrimaryKeyChanges> LoadPKChanges()
        {
            var primaryKeyDataChanges = new MappedPrimaryKeyChanges();

            // LocalDateTime turns each bound into the machine's local clock time and drops the
            // offset, so the window sent to the repository depends on the server's time zone.
            var localStringIntDateTimeChanges = await _localPkChangesRepository.GetPrimaryKeyStringIntDateTimeChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (tPA_PrimaryKeyStringIntDateTimeChanges change in localStringIntDateTimeChanges)
            {
                // Every loaded change gets -1 as its mapped value at this point; only the anQId
                // key is settled here.
                primaryKeyDataChanges.LocalToCentralChangeIdentityMap.Add(change.anQId, -1);

                // ToDictionary gives each key its own definition dictionary, so adding to one
                // key's definition does not touch another key or _primaryKeyDefinition. The column
                // definition objects inside are still shared.
                var oldPrimaryKey = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                // Column names come from the change row itself, not from the definition, so the
                // Values keys are whatever names the tracking row recorded.
                oldPrimaryKey.Values.Add(change.StringColumnName1, change.OldStringKey1);
                oldPrimaryKey.Values.Add(change.IntColumnName1, change.OldIntKey1);
                oldPrimaryKey.Values.Add(change.DateTimeColumnName1, change.OldDateTimeKey1);
                primaryKeyDataChanges.LocalOldPrimaryKeyValues.Add(change.anQId, oldPrimaryKey);

                var newPrimaryKey = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                newPrimaryKey.Values.Add(change.StringColumnName1, change.NewStringKey1);
                newPrimaryKey.Values.Add(change.IntColumnName1, change.NewIntKey1);
                newPrimaryKey.Values.Add(change.DateTimeColumnName1, change.NewDateTimeKey1);
                primaryKeyDataChanges.LocalNewPrimaryKeyValues.Add(change.anQId, newPrimaryKey);
            }

            // Deletes carry one key each rather than an old and new pair, so only one
            // PrimaryKeyData is built per row.
            var localStringIntDateTimeDeletes = await _localPkChangesRepository.GetPrimaryKeyStringIntDateTimeDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (tPA_PrimaryKeyStringIntDateTimeDeletes delete in localStringIntDateTimeDeletes)
            {
                primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.Add(delete.anQId, -1);
                var primaryKeyData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                primaryKeyData.Values.Add(delete.StringColumnName1, delete.StringKey1);
                primaryKeyData.Values.Add(delete.IntColumnName1, delete.IntKey1);
                primaryKeyData.Values.Add(delete.DateTimeColumnName1, delete.DateTimeKey1);
                primaryKeyDataChanges.LocalDeletedPrimaryKeyValues.Add(delete.anQId, primaryKeyData);
            }

            // The central side is read with the same table name and the same local-time window as
            // the local side, so both sides cover the same period.
            var centralStringIntDateTimeChanges = await _centralDataRepository.GetPrimaryKeyStringIntDateTimeChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (PrimaryKeyStringIntDateTimeChanges change in centralStringIntDateTimeChanges)
            {
                primaryKeyDataChanges.CentralToLocalChangeIdentityMap.Add(change.anQId, -1);

                var oldPrimaryKey = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                oldPrimaryKey.Values.Add(change.StringColumnName1, change.OldStringKey1);
                oldPrimaryKey.Values.Add(change.IntColumnName1, change.OldIntKey1);
                oldPrimaryKey.Values.Add(change.DateTimeColumnName1, change.OldDateTimeKey1);
                primaryKeyDataChanges.CentralOldPrimaryKeyValues.Add(change.anQId, oldPrimaryKey);

                var newPrimaryKey = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                newPrimaryKey.Values.Add(change.StringColumnName1, change.NewStringKey1);
                newPrimaryKey.Values.Add(change.IntColumnName1, change.NewIntKey1);
                newPrimaryKey.Values.Add(change.DateTimeColumnName1, change.NewDateTimeKey1);
                primaryKeyDataChanges.CentralNewPrimaryKeyValues.Add(change.anQId, newPrimaryKey);
            }

            var centralStringIntDateTimeDeletes = await _centralDataRepository.GetPrimaryKeyStringIntDateTimeDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (PrimaryKeyStringIntDateTimeDeletes delete in centralStringIntDateTimeDeletes)
            {
                primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.Add(delete.anQId, -1);
                var primaryKeyData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                primaryKeyData.Values.Add(delete.StringColumnName1, delete.StringKey1);
                primaryKeyData.Values.Add(delete.IntColumnName1, delete.IntKey1);
                primaryKeyData.Values.Add(delete.DateTimeColumnName1, delete.DateTimeKey1);
                primaryKeyDataChanges.CentralDeletedPrimaryKeyValues.Add(delete.anQId, primaryKeyData);
            }

            return primaryKeyDataChanges;
        }

        /// <summary>
        /// Builds the changes as old-key to new-key pairs plus plain delete lists, with no anQId
        /// identity maps. Unlike LoadPKChanges, the key type is fixed to StringIntDateTime rather
        /// than read from the definition, and changes from both sides are read before any deletes.
        /// </summary>
        public async Task<RegularPrimaryKeyChanges> LoadChanges()
        {
            var primaryKeyDataChanges = new RegularPrimaryKeyChanges();

            var localStringIntDateTimeChanges = await _localPkChangesRepository.GetPrimaryKeyStringIntDateTimeChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (tPA_PrimaryKeyStringIntDateTimeChanges change in localStringIntDateTimeChanges)
            {
                PrimaryKeyData oldPrimaryKey = new PrimaryKeyData(PrimaryKeyType.StringIntDateTime);
                // Column definitions are added one at a time through AddColumnDefinition instead
                // of copying the definition dictionary.
                foreach (PrimaryKeyColumnDefinition def in _primaryKeyDefinition.Definition.Values)
                {
                    oldPrimaryKey.AddColumnDefinition(def);
                }
                oldPrimaryKey.AddValue(change.StringColumnName1, change.OldStringKey1);
                oldPrimaryKey.AddValue(change.IntColumnName1, change.OldIntKey1);
                oldPrimaryKey.AddValue(change.DateTimeColumnName1, change.OldDateTimeKey1);


                PrimaryKeyData newPrimaryKey = new PrimaryKeyData(PrimaryKeyType.StringIntDateTime);
                foreach (PrimaryKeyColumnDefinition def in _primaryKeyDefinition.Definition.Values)
                {
                    newPrimaryKey.AddColumnDefinition(def);
                }
                newPrimaryKey.AddValue(change.StringColumnName1, change.NewStringKey1);
                newPrimaryKey.AddValue(change.IntColumnName1, change.NewIntKey1);
                newPrimaryKey.AddValue(change.DateTimeColumnName1, change.NewDateTimeKey1);
                // The old key is the entry's key and the new key its value, so every change row
                // gives one entry.
                primaryKeyDataChanges.LocalPrimaryKeyChanges.Add(oldPrimaryKey, newPrimaryKey);
            }

            var centralStringIntDateTimeChanges = await _centralDataRepository.GetPrimaryKeyStringIntDateTimeChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (PrimaryKeyStringIntDateTimeChanges change in centralStringIntDateTimeChanges)
            {
                PrimaryKeyData oldPrimaryKey = new PrimaryKeyData(PrimaryKeyType.StringIntDateTime);
                foreach (PrimaryKeyColumnDefinition def in _primaryKeyDefinition.Definition.Values)
                {
                    oldPrimaryKey.AddColumnDefinition(def);
                }
                oldPrimaryKey.AddValue(change.StringColumnName1, change.OldStringKey1);
                oldPrimaryKey.AddValue(change.IntColumnName1, change.OldIntKey1);
                oldPrimaryKey.AddValue(change.DateTimeColumnName1, change.OldDateTimeKey1);


                PrimaryKeyData newPrimaryKey = new PrimaryKeyData(PrimaryKeyType.StringIntDateTime);
                foreach (PrimaryKeyColumnDefinition def in _primaryKeyDefinition.Definition.Values)
                {
                    newPrimaryKey.AddColumnDefinition(def);
                }
                newPrimaryKey.AddValue(change.StringColumnName1, change.NewStringKey1);
                newPrimaryKey.AddValue(change.IntColumnName1, change.NewIntKey1);
                newPrimaryKey.AddValue(change.DateTimeColumnName1, change.NewDateTimeKey1);
                primaryKeyDataChanges.CentralPrimaryKeyChanges.Add(oldPrimaryKey, newPrimaryKey);
            }

            // Local deletes go into a list, so every delete row is kept in the order the
            // repository returns it.
            var localStringIntDateTimeDeletes = await _localPkChangesRepository.GetPrimaryKeyStringIntDateTimeDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (tPA_PrimaryKeyStringIntDateTimeDeletes delete in localStringIntDateTimeDeletes)
            {
                PrimaryKeyData primaryKeyData = new PrimaryKeyData(PrimaryKeyType.StringIntDateTime);
                foreach (PrimaryKeyColumnDefinition def in _primaryKeyDefinition.Definition.Values)
                {
                    primaryKeyData.AddColumnDefinition(def);
                }
                primaryKeyData.AddValue(delete.StringColumnName1, delete.StringKey1);
                primaryKeyData.AddValue(delete.IntColumnName1, delete.IntKey1);
                primaryKeyData.AddValue(delete.DateTimeColumnName1, delete.DateTimeKey1);
                primaryKeyDataChanges.LocalPrimaryKeyDeletes.Add(primaryKeyData);
            }

            var centralStringIntDateTimeDeletes = await _centralDataRepository.GetPrimaryKeyStringIntDateTimeDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (PrimaryKeyStringIntDateTimeDeletes delete in centralStringIntDateTimeDeletes)
            {
                PrimaryKeyData primaryKeyData = new PrimaryKeyData(PrimaryKeyType.StringIntDateTime);
                foreach (PrimaryKeyColumnDefinition def in _primaryKeyDefinition.Definition.Values)
                {
                    primaryKeyData.AddColumnDefinition(def);
                }
                primaryKeyData.AddValue(delete.StringColumnName1, delete.StringKey1);
                primaryKeyData.AddValue(delete.IntColumnName1, delete.IntKey1);
                primaryKeyData.AddValue(delete.DateTimeColumnName1, delete.DateTimeKey1);
                primaryKeyDataChanges.CentralPrimaryKeyDeletes.Add(primaryKeyData);
            }

            return primaryKeyDataChanges;
        }
    }
}
