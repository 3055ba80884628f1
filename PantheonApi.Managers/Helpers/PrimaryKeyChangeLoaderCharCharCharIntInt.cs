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
    /// Loads primary-key changes and deletes for one table whose key is three string columns and
    /// two int columns. Both the local change-tracking store and the central store are read over
    /// the same table name and the same from/to window.
    /// </summary>
    public class PrimaryKeyChangeLoaderCharCharCharIntInt : PrimaryKeyChangeLoaderBase, IPrimaryKeyChangeLoader
    {
        public PrimaryKeyChangeLoaderCharCharCharIntInt(IPantheonChangeTrackingRepository localPkChangesRepository,
            IPantheonRemoteDataRepository centralDataRepository, string tableName, DateTimeOffset @from,
            DateTimeOffset to, PrimaryKeyDefinitionData primaryKeyDefinition)
            : base(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition)
        {
        }

        /// <summary>
        /// Builds the id-keyed form: every row is filed under its anQId in an identity map, and its
        /// key values go in matching value maps. With no rows in the window, all maps come back
        /// empty.
        /// </summary>
        public async Task<MappedPrimaryKeyChanges> LoadPKChanges()
        {
            var primaryKeyDataChanges = new MappedPrimaryKeyChanges();
            // The DateTimeOffset bounds are turned into DateTime values in this machine's local
            // zone before querying. Both stores therefore get the same local bounds, not UTC ones.
            var localChanges =
                await _localPkChangesRepository.GetPrimaryKeyStringStringStringIntIntChangesAsync(_tableName,
                    _from.LocalDateTime, _to
                        .LocalDateTime);
            foreach (var change in localChanges)
            {
                // Each local change starts out mapped to -1. Nothing in this loader assigns any
                // other counterpart id.
                primaryKeyDataChanges.LocalToCentralChangeIdentityMap.Add(change.anQId, -1);
                // The definition is copied with ToDictionary for each PrimaryKeyData. Changing one
                // instance's Definition then leaves the shared definition and the other instances
                // alone. The copy is shallow, so the definition values themselves are still
                // shared.
                var oldValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                // Column names come from the change row, not from the definition. Values are keyed
                // by whatever names the store returned.
                oldValues.Values.Add(change.StringColumnName1, change.OldStringKey1);
                oldValues.Values.Add(change.StringColumnName2, change.OldStringKey2);
                oldValues.Values.Add(change.StringColumnName3, change.OldStringKey3);
                oldValues.Values.Add(change.IntColumnName1, change.OldIntKey1);
                oldValues.Values.Add(change.IntColumnName2, change.OldIntKey2);
                // One anQId keys the identity map, the old values and the new values. The three
                // maps stay in step for every change.
                primaryKeyDataChanges.LocalOldPrimaryKeyValues.Add(change.anQId, oldValues);
                var newValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                newValues.Values.Add(change.StringColumnName1, change.NewStringKey1);
                newValues.Values.Add(change.StringColumnName2, change.NewStringKey2);
                newValues.Values.Add(change.StringColumnName3, change.NewStringKey3);
                newValues.Values.Add(change.IntColumnName1, change.NewIntKey1);
                newValues.Values.Add(change.IntColumnName2, change.NewIntKey2);
                primaryKeyDataChanges.LocalNewPrimaryKeyValues.Add(change.anQId, newValues);
            }

            // Deletes are read separately from key changes and keep their own identity map. An
            // anQId can therefore appear among both changes and deletes.
            var localDeleted =
                await _localPkChangesRepository.GetPrimaryKeyStringStringStringIntIntDeletesAsync(_tableName,
                    _from.LocalDateTime, _to
                        .LocalDateTime);
            foreach (var deleted in localDeleted)
            {
                // Like local changes, each deleted anQId starts out mapped to -1.
                primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.Add(deleted.anQId, -1);
                var deletedValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                deletedValues.Values.Add(deleted.StringColumnName1, deleted.StringKey1);
                deletedValues.Values.Add(deleted.StringColumnName2, deleted.StringKey2);
                deletedValues.Values.Add(deleted.StringColumnName3, deleted.StringKey3);
                deletedValues.Values.Add(deleted.IntColumnName1, deleted.IntKey1);
                deletedValues.Values.Add(deleted.IntColumnName2, deleted.IntKey2);
                primaryKeyDataChanges.LocalDeletedPrimaryKeyValues.Add(deleted.anQId, deletedValues);
            }

            var centralChanges =
                await _centralDataRepository.GetPrimaryKeyStringStringStringIntIntChangesAsync(_tableName,
                    _from.LocalDateTime, _to
                        .LocalDateTime);
            foreach (PrimaryKeyStringStringStringIntIntChanges change in centralChanges)
            {
                // Central rows fill the CentralToLocal maps. That keeps them apart from the local
                // rows, even when an anQId value occurs on both sides.
                primaryKeyDataChanges.CentralToLocalChangeIdentityMap.Add(change.anQId, -1);
                var oldValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                oldValues.Values.Add(change.StringColumnName1, change.OldStringKey1);
                oldValues.Values.Add(change.StringColumnName2, change.OldStringKey2);
                oldValues.Values.Add(change.StringColumnName3, change.OldStringKey3);
                oldValues.Values.Add(change.IntColumnName1, change.OldIntKey1);
                oldValues.Values.Add(change.IntColumnName2, change.OldIntKey2);
                primaryKeyDataChanges.CentralOldPrimaryKeyValues.Add(change.anQId, oldValues);
                var newValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                newValues.Values.Add(change.StringColumnName1, change.NewStringKey1);
                newValues.Values.Add(change.StringColumnName2, change.NewStringKey2);
                newValues.Values.Add(change.StringColumnName3, change.NewStringKey3);
                newValues.Values.Add(change.IntColumnName1, change.NewIntKey1);
                newValues.Values.Add(change.IntColumnName2, change.NewIntKey2);
                primaryKeyDataChanges.CentralNewPrimaryKeyValues.Add(change.anQId, newValues);
            }

            var centralDeleted =
                await _centralDataRepository.GetPrimaryKeyStringStringStringIntIntDeletesAsync(
                    _tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var deleted in centralDeleted)
            {
                // Central deletes also start out mapped to -1. They are kept apart from central
                // changes.
                primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.Add(deleted.anQId, -1);
                var deletedValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                deletedValues.Values.Add(deleted.StringColumnName1, deleted.StringKey1);
                deletedValues.Values.Add(deleted.StringColumnName2, deleted.StringKey2);
                deletedValues.Values.Add(deleted.StringColumnName3, deleted.StringKey3);
                deletedValues.Values.Add(deleted.IntColumnName1, deleted.IntKey1);
                deletedValues.Values.Add(deleted.IntColumnName2, deleted.IntKey2);
                primaryKeyDataChanges.CentralDeletedPrimaryKeyValues.Add(deleted.anQId, deletedValues);
            }
            // Order in this method: local changes, local deletes, central changes, central
            // deletes. Each query finishes before the next one starts.
            return primaryKeyDataChanges;
        }

        /// <summary>
        /// Builds the key-pair form: changes are stored as old key to new key, and deletes as a
        /// list of keys, with no anQId. Order here: local changes, central changes, local deletes,
        /// central deletes.
        /// </summary>
        public async Task<RegularPrimaryKeyChanges> LoadChanges()
        {
            var primaryKeyDataChanges = new RegularPrimaryKeyChanges();
            var localChanges = await _localPkChangesRepository
                .GetPrimaryKeyStringStringStringIntIntChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var change in localChanges)
            {
                // The key type is always CharCharCharIntInt here. LoadPKChanges takes it from the
                // definition instead.
                var oldValues = new PrimaryKeyData(PrimaryKeyType.CharCharCharIntInt);
                // Column definitions are added one at a time from the definition's values. The
                // definition's own keys are not carried over as they are in LoadPKChanges.
                foreach (var definition in _primaryKeyDefinition.Definition.Values)
                {
                    oldValues.AddColumnDefinition(definition);
                }

                oldValues.AddValue(change.StringColumnName1, change.OldStringKey1);
                oldValues.AddValue(change.StringColumnName2, change.OldStringKey2);
                oldValues.AddValue(change.StringColumnName3, change.OldStringKey3);
                oldValues.AddValue(change.IntColumnName1, change.OldIntKey1);
                oldValues.AddValue(change.IntColumnName2, change.OldIntKey2);
                var newValues = new PrimaryKeyData(PrimaryKeyType.CharCharCharIntInt);
                foreach (var definition in _primaryKeyDefinition.Definition.Values)
                {
                    newValues.AddColumnDefinition(definition);
                }

                newValues.AddValue(change.StringColumnName1, change.NewStringKey1);
                newValues.AddValue(change.StringColumnName2, change.NewStringKey2);
                newValues.AddValue(change.StringColumnName3, change.NewStringKey3);
                newValues.AddValue(change.IntColumnName1, change.NewIntKey1);
                newValues.AddValue(change.IntColumnName2, change.NewIntKey2);
                // The old key data is the entry key and the new key data its value. Old keys must
                // be distinct under the map's key comparison.
                primaryKeyDataChanges.LocalPrimaryKeyChanges.Add(oldValues, newValues);
            }

            var centralChanges =
                await _centralDataRepository.GetPrimaryKeyStringStringStringIntIntChangesAsync(_tableName,
                    _from.LocalDateTime, _to
                        .LocalDateTime);
            foreach (PrimaryKeyStringStringStringIntIntChanges change in centralChanges)
            {
                var oldValues = new PrimaryKeyData(PrimaryKeyType.CharCharCharIntInt);
                foreach (var definition in _primaryKeyDefinition.Definition.Values)
                {
                    oldValues.AddColumnDefinition(definition);
                }

                oldValues.AddValue(change.StringColumnName1, change.OldStringKey1);
                oldValues.AddValue(change.StringColumnName2, change.OldStringKey2);
                oldValues.AddValue(change.StringColumnName3, change.OldStringKey3);
                oldValues.AddValue(change.IntColumnName1, change.OldIntKey1);
                oldValues.AddValue(change.IntColumnName2, change.OldIntKey2);
                var newValues = new PrimaryKeyData(PrimaryKeyType.CharCharCharIntInt);
                foreach (var definition in _primaryKeyDefinition.Definition.Values)
                {
                    newValues.AddColumnDefinition(definition);
                }

                newValues.AddValue(change.StringColumnName1, change.NewStringKey1);
                newValues.AddValue(change.StringColumnName2, change.NewStringKey2);
                newValues.AddValue(change.StringColumnName3, change.NewStringKey3);
                newValues.AddValue(change.IntColumnName1, change.NewIntKey1);
                newValues.AddValue(change.IntColumnName2, change.NewIntKey2);
                // Central changes go to their own collection, so local and central changes with
                // equal keys do not collide.
                primaryKeyDataChanges.CentralPrimaryKeyChanges.Add(oldValues, newValues);
            }


            var localDeleted =
                await _localPkChangesRepository.GetPrimaryKeyStringStringStringIntIntDeletesAsync(_tableName,
                    _from.LocalDateTime, _to.LocalDateTime);
            foreach (tPA_PrimaryKeyStringStringStringIntIntDeletes deleted in localDeleted)
            {
                var deletedValues = new PrimaryKeyData(PrimaryKeyType.CharCharCharIntInt);
                foreach (var definition in _primaryKeyDefinition.Definition.Values)
                {
                    deletedValues.AddColumnDefinition(definition);
                }

                deletedValues.AddValue(deleted.StringColumnName1, deleted.StringKey1);
                deletedValues.AddValue(deleted.StringColumnName2, deleted.StringKey2);
                deletedValues.AddValue(deleted.StringColumnName3, deleted.StringKey3);
                deletedValues.AddValue(deleted.IntColumnName1, deleted.IntKey1);
                deletedValues.AddValue(deleted.IntColumnName2, deleted.IntKey2);
                // Deletes hold only the key values. No old/new pairing and no id is kept.
                primaryKeyDataChanges.LocalPrimaryKeyDeletes.Add(deletedValues);
            }

            var centralDeleted =
                await _centralDataRepository.GetPrimaryKeyStringStringStringIntIntDeletesAsync(
                    _tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (PrimaryKeyStringStringStringIntIntDeletes deleted in centralDeleted)
            {
                var deletedValues = new PrimaryKeyData(PrimaryKeyType.CharCharCharIntInt);
                foreach (var definition in _primaryKeyDefinition.Definition.Values)
                {
                    deletedValues.AddColumnDefinition(definition);
                }

                deletedValues.AddValue(deleted.StringColumnName1, deleted.StringKey1);
                deletedValues.AddValue(deleted.StringColumnName2, deleted.StringKey2);
                deletedValues.AddValue(deleted.StringColumnName3, deleted.StringKey3);
                deletedValues.AddValue(deleted.IntColumnName1, deleted.IntKey1);
                deletedValues.AddValue(deleted.IntColumnName2, deleted.IntKey2);
                // Central deletes are collected apart from local deletes, in the order the store
                // returns them.
                primaryKeyDataChanges.CentralPrimaryKeyDeletes.Add(deletedValues);
            }

            return primaryKeyDataChanges;
        }
    }
}
