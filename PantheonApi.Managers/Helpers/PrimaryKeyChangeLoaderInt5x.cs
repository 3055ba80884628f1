/*
 * Reads the primary-key changes and deletes recorded for one table within a time window, for keys
 * made of five integer columns. It reads from a local change-tracking repository and from a
 * central repository. Each tracked row carries five column names and five integer values, which
 * are copied into PrimaryKeyData objects shaped by the shared key definition. LoadPKChanges keys
 * every result by the row's anQId and seeds identity maps with -1, while LoadChanges pairs old and
 * new keys directly and lists deletes on their own. Both methods use only the inherited table
 * name, window, repositories and key definition, and each call queries the repositories again.
 */
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonSync.Common.Enumerations;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Helpers
{
    /// <summary>
    /// Loader for the five-integer key shape; the repositories, table name, window bounds and key
    /// definition it reads are fields inherited from PrimaryKeyChangeLoaderBase.
    /// </summary>
    class PrimaryKeyChangeLoaderInt5x : PrimaryKeyChangeLoaderBase, IPrimaryKeyChangeLoader
    {
        /// <summary>
        /// Keeps no state of its own: every argument is handed to the base constructor, and the
        /// Load methods read them back through the inherited fields.
        /// </summary>
        public PrimaryKeyChangeLoaderInt5x(
            IPantheonChangeTrackingRepository localPkChangesRepository,
            IPantheonRemoteDataRepository centralDataRepository,
            string tableName,
            DateTimeOffset from,
            DateTimeOffset to,
            PrimaryKeyDefinitionData primaryKeyDefinition)
            : base(
                     localPkChangesRepository,
                     centralDataRepository,
                     tableName,
                     from,
                     to,
                     primaryKeyDefinition)
        {

        }

        /// <summary>
        /// Builds a MappedPrimaryKeyChanges in four passes: local changes, local deletes, central
        /// changes, central deletes. Every entry is stored under the source row's anQId, so one
        /// anQId links a row's identity-map slot to its key values. The -1 put in each identity map
        /// is only a placeholder, because this method never sets a real counterpart id.
        /// </summary>
        public async Task<MappedPrimaryKeyChanges> LoadPKChanges()
        {
            var primaryKeyDataChanges = new MappedPrimaryKeyChanges();

            #region Load local changes
            // The window bounds are converted with DateTimeOffset.LocalDateTime, so the repository
            // receives both instants expressed in this machine's time zone rather than with their
            // original offsets.
            var localChanges = await _localPkChangesRepository.GetPrimaryKeyInt5xChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (tPA_PrimaryKeyInt5xChanges change in localChanges)
            {
                // One placeholder entry per local change row, keyed by that row's anQId.
                primaryKeyDataChanges.LocalToCentralChangeIdentityMap.Add(change.anQId, -1);

                // Each PrimaryKeyData gets its own Definition dictionary from ToDictionary, so
                // adding or removing entries on one object leaves _primaryKeyDefinition and the
                // other objects unchanged; the entry values themselves are carried over as they
                // are.
                var primaryKeyValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                // Five name/value pairs are added for every row, one per column slot of the
                // tracked record, using the old integer keys for this object.
                primaryKeyValues.Values.Add(change.ColumnName1, change.OldIntKey1);
                primaryKeyValues.Values.Add(change.ColumnName2, change.OldIntKey2);
                primaryKeyValues.Values.Add(change.ColumnName3, change.OldIntKey3);
                primaryKeyValues.Values.Add(change.ColumnName4, change.OldIntKey4);
                primaryKeyValues.Values.Add(change.ColumnName5, change.OldIntKey5);
                // Old keys of the local change, stored under the same anQId as its identity-map
                // entry.
                primaryKeyDataChanges.LocalOldPrimaryKeyValues.Add(change.anQId, primaryKeyValues);
                // A second, separate object holds the new keys, so old and new values never share
                // one value set.
                var newPrimaryKeyValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                newPrimaryKeyValues.Values.Add(change.ColumnName1, change.NewIntKey1);
                newPrimaryKeyValues.Values.Add(change.ColumnName2, change.NewIntKey2);
                newPrimaryKeyValues.Values.Add(change.ColumnName3, change.NewIntKey3);
                newPrimaryKeyValues.Values.Add(change.ColumnName4, change.NewIntKey4);
                newPrimaryKeyValues.Values.Add(change.ColumnName5, change.NewIntKey5);
                // New keys go under the same anQId as the old ones, which is how a caller matches
                // the two halves of a change.
                primaryKeyDataChanges.LocalNewPrimaryKeyValues.Add(change.anQId, newPrimaryKeyValues);
            }
            #endregion

            #region Load deletes
            // Delete rows carry a single key set, IntKey1 to IntKey5, rather than old and new
            // values.
            var localDeletes = await _localPkChangesRepository.GetPrimaryKeyInt5xDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (tPA_PrimaryKeyInt5xDeletes change in localDeletes)
            {
                // Delete ids go into a map separate from the change ids, so a change row and a
                // delete row with the same anQId land in different collections.
                primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.Add(change.anQId, -1);

                var primaryKeyValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                primaryKeyValues.Values.Add(change.ColumnName1, change.IntKey1);
                primaryKeyValues.Values.Add(change.ColumnName2, change.IntKey2);
                primaryKeyValues.Values.Add(change.ColumnName3, change.IntKey3);
                primaryKeyValues.Values.Add(change.ColumnName4, change.IntKey4);
                primaryKeyValues.Values.Add(change.ColumnName5, change.IntKey5);
                primaryKeyDataChanges.LocalDeletedPrimaryKeyValues.Add(change.anQId, primaryKeyValues);
            }
            #endregion

            #region Load Central changes
            // Central rows come back as PrimaryKeyInt5xChanges rather than the local tPA_ model,
            // but their fields are read the same way and use the same converted window.
            var centralChanges = await _centralDataRepository.GetPrimaryKeyInt5xChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (PrimaryKeyInt5xChanges change in centralChanges)
            {
                // The central-to-local map mirrors the local-to-central one and is again seeded
                // with -1 for each central anQId.
                primaryKeyDataChanges.CentralToLocalChangeIdentityMap.Add(change.anQId, -1);
                var primaryKeyValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                primaryKeyValues.Values.Add(change.ColumnName1, change.OldIntKey1);
                primaryKeyValues.Values.Add(change.ColumnName2, change.OldIntKey2);
                primaryKeyValues.Values.Add(change.ColumnName3, change.OldIntKey3);
                primaryKeyValues.Values.Add(change.ColumnName4, change.OldIntKey4);
                primaryKeyValues.Values.Add(change.ColumnName5, change.OldIntKey5);
                // Old central keys, keyed by the central row's anQId.
                primaryKeyDataChanges.CentralOldPrimaryKeyValues.Add(change.anQId, primaryKeyValues);
                var newPrimaryKeyValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                newPrimaryKeyValues.Values.Add(change.ColumnName1, change.NewIntKey1);
                newPrimaryKeyValues.Values.Add(change.ColumnName2, change.NewIntKey2);
                newPrimaryKeyValues.Values.Add(change.ColumnName3, change.NewIntKey3);
                newPrimaryKeyValues.Values.Add(change.ColumnName4, change.NewIntKey4);
                newPrimaryKeyValues.Values.Add(change.ColumnName5, change.NewIntKey5);
                // New central keys, under the same anQId as their old counterpart.
                primaryKeyDataChanges.CentralNewPrimaryKeyValues.Add(change.anQId, newPrimaryKeyValues);
            }
            #endregion

            #region Load Central Deletes
            // Central deletes fill their own identity map and key collection, apart from the
            // central changes.
            var centralDeletes = await _centralDataRepository.GetPrimaryKeyInt5xDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (PrimaryKeyInt5xDeletes change in centralDeletes)
            {
                primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.Add(change.anQId, -1);
                var primaryKeyValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                primaryKeyValues.Values.Add(change.ColumnName1, change.IntKey1);
                primaryKeyValues.Values.Add(change.ColumnName2, change.IntKey2);
                primaryKeyValues.Values.Add(change.ColumnName3, change.IntKey3);
                primaryKeyValues.Values.Add(change.ColumnName4, change.IntKey4);
                primaryKeyValues.Values.Add(change.ColumnName5, change.IntKey5);
                // Each deleted central key is stored under the anQId that was also put in
                // CentralToLocalDeleteIdentityMap.
                primaryKeyDataChanges.CentralDeletedPrimaryKeyValues.Add(change.anQId, primaryKeyValues);
            }
            #endregion
            // If the window holds no rows, the object is returned with nothing added to it.
            return primaryKeyDataChanges;
        }

        /// <summary>
        /// Reads the same four sources as LoadPKChanges but keeps no anQIds and no identity maps.
        /// Changes become old-key/new-key pairs in LocalPrimaryKeyChanges and
        /// CentralPrimaryKeyChanges, and deletes become single key sets in LocalPrimaryKeyDeletes
        /// and CentralPrimaryKeyDeletes. The passes run in a different order than in LoadPKChanges,
        /// but each one fills its own collection.
        /// </summary>
        public async Task<RegularPrimaryKeyChanges> LoadChanges()
        {
            var primaryKeyDataChanges = new RegularPrimaryKeyChanges();
            #region Load local changes
            var localChanges = await _localPkChangesRepository.GetPrimaryKeyInt5xChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var change in localChanges)
            {
                // The key type is fixed to PrimaryKeyType.Int5x here, whereas LoadPKChanges takes
                // it from _primaryKeyDefinition.PrimaryKeyType.
                var oldValuePrimaryKeyData = new PrimaryKeyData(PrimaryKeyType.Int5x);
                // Column definitions are added one at a time through AddColumnDefinition from the
                // definition's values, instead of copying the Definition dictionary as
                // LoadPKChanges does.
                foreach (var pkColumnDefinition in _primaryKeyDefinition.Definition.Values)
                {
                    oldValuePrimaryKeyData.AddColumnDefinition(pkColumnDefinition);
                }
                // Old values go in through AddValue, from slot 1 to slot 5, pairing each column
                // name with its old integer key.
                oldValuePrimaryKeyData.AddValue(change.ColumnName1, change.OldIntKey1);
                oldValuePrimaryKeyData.AddValue(change.ColumnName2, change.OldIntKey2);
                oldValuePrimaryKeyData.AddValue(change.ColumnName3, change.OldIntKey3);
                oldValuePrimaryKeyData.AddValue(change.ColumnName4, change.OldIntKey4);
                oldValuePrimaryKeyData.AddValue(change.ColumnName5, change.OldIntKey5);

                // A separate object is built for the new keys, with the same column definitions
                // added again.
                var newValuePrimaryKeyData = new PrimaryKeyData(PrimaryKeyType.Int5x);
                foreach (var pkColumnDefinition in _primaryKeyDefinition.Definition.Values)
                {
                    newValuePrimaryKeyData.AddColumnDefinition(pkColumnDefinition);
                }
                newValuePrimaryKeyData.AddValue(change.ColumnName1, change.NewIntKey1);
                newValuePrimaryKeyData.AddValue(change.ColumnName2, change.NewIntKey2);
                newValuePrimaryKeyData.AddValue(change.ColumnName3, change.NewIntKey3);
                newValuePrimaryKeyData.AddValue(change.ColumnName4, change.NewIntKey4);
                newValuePrimaryKeyData.AddValue(change.ColumnName5, change.NewIntKey5);
                // Old and new keys are added together as one pair, old first; the pair itself
                // takes the place of the anQId link used by LoadPKChanges.
                primaryKeyDataChanges.LocalPrimaryKeyChanges.Add(oldValuePrimaryKeyData, newValuePrimaryKeyData);
            }
            #endregion
            #region Load Central Changes

            // Central changes are read with the same table name and converted window as the local
            // ones.
            var centralChanges = await _centralDataRepository.GetPrimaryKeyInt5xChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (PrimaryKeyInt5xChanges change in centralChanges)
            {
                var oldValuePrimaryKeyData = new PrimaryKeyData(PrimaryKeyType.Int5x);
                foreach (var pkColumnDefinition in _primaryKeyDefinition.Definition.Values)
                {
                    oldValuePrimaryKeyData.AddColumnDefinition(pkColumnDefinition);
                }
                oldValuePrimaryKeyData.AddValue(change.ColumnName1, change.OldIntKey1);
                oldValuePrimaryKeyData.AddValue(change.ColumnName2, change.OldIntKey2);
                oldValuePrimaryKeyData.AddValue(change.ColumnName3, change.OldIntKey3);
                oldValuePrimaryKeyData.AddValue(change.ColumnName4, change.OldIntKey4);
                oldValuePrimaryKeyData.AddValue(change.ColumnName5, change.OldIntKey5);

                var newValuePrimaryKeyData = new PrimaryKeyData(PrimaryKeyType.Int5x);
                foreach (var pkColumnDefinition in _primaryKeyDefinition.Definition.Values)
                {
                    newValuePrimaryKeyData.AddColumnDefinition(pkColumnDefinition);
                }
                newValuePrimaryKeyData.AddValue(change.ColumnName1, change.NewIntKey1);
                newValuePrimaryKeyData.AddValue(change.ColumnName2, change.NewIntKey2);
                newValuePrimaryKeyData.AddValue(change.ColumnName3, change.NewIntKey3);
                newValuePrimaryKeyData.AddValue(change.ColumnName4, change.NewIntKey4);
                newValuePrimaryKeyData.AddValue(change.ColumnName5, change.NewIntKey5);
                // Central pairs go to their own collection, so local and central changes stay
                // apart even when their keys are equal.
                primaryKeyDataChanges.CentralPrimaryKeyChanges.Add(oldValuePrimaryKeyData, newValuePrimaryKeyData);
            }
            #endregion

            #region Load Local Deletes
            // Local deletes are read only after both change passes here, each from the same
            // converted window.
            var localDeletes = await _localPkChangesRepository.GetPrimaryKeyInt5xDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var change in localDeletes)
            {
                var primaryKeyValuePrimaryKeyData = new PrimaryKeyData(PrimaryKeyType.Int5x);
                foreach (var pkColumnDefinition in _primaryKeyDefinition.Definition.Values)
                {
                    primaryKeyValuePrimaryKeyData.AddColumnDefinition(pkColumnDefinition);
                }
                primaryKeyValuePrimaryKeyData.AddValue(change.ColumnName1, change.IntKey1);
                primaryKeyValuePrimaryKeyData.AddValue(change.ColumnName2, change.IntKey2);
                primaryKeyValuePrimaryKeyData.AddValue(change.ColumnName3, change.IntKey3);
                primaryKeyValuePrimaryKeyData.AddValue(change.ColumnName4, change.IntKey4);
                primaryKeyValuePrimaryKeyData.AddValue(change.ColumnName5, change.IntKey5);
                // Each deleted key is added on its own, with no id attached to it.
                primaryKeyDataChanges.LocalPrimaryKeyDeletes.Add(primaryKeyValuePrimaryKeyData);
            }
            #endregion
            #region Load Central Deletes
            // Central deletes follow the same steps as the local ones, building a single key set
            // per row.
            var centralDeletes = await _centralDataRepository.GetPrimaryKeyInt5xDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (PrimaryKeyInt5xDeletes change in centralDeletes)
            {
                var primaryKeyValuePrimaryKeyData = new PrimaryKeyData(PrimaryKeyType.Int5x);
                foreach (var pkColumnDefinition in _primaryKeyDefinition.Definition.Values)
                {
                    primaryKeyValuePrimaryKeyData.AddColumnDefinition(pkColumnDefinition);
                }
                primaryKeyValuePrimaryKeyData.AddValue(change.ColumnName1, change.IntKey1);
                primaryKeyValuePrimaryKeyData.AddValue(change.ColumnName2, change.IntKey2);
                primaryKeyValuePrimaryKeyData.AddValue(change.ColumnName3, change.IntKey3);
                primaryKeyValuePrimaryKeyData.AddValue(change.ColumnName4, change.IntKey4);
                primaryKeyValuePrimaryKeyData.AddValue(change.ColumnName5, change.IntKey5);
                // Central deleted keys are collected apart from the local deleted keys.
                primaryKeyDataChanges.CentralPrimaryKeyDeletes.Add(primaryKeyValuePrimaryKeyData);
            }
            #endregion

            // Holds all four collections; for an empty window nothing has been added to any of
            // them.
            return primaryKeyDataChanges;
        }
    }
}
