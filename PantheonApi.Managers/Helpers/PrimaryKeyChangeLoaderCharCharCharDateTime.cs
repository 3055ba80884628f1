/*
 * Reads the primary key changes and deletions recorded for one table in a time window from a local
 * and a central repository, and turns each row into PrimaryKeyData objects for a key of three
 * string columns and one DateTime column. The constructor only passes the repositories, table
 * name, window and key definition to PrimaryKeyChangeLoaderBase, and both methods read them from
 * there. LoadPKChanges groups the results by each row's anQId and records a -1 identity
 * placeholder for every id. LoadChanges ignores the ids and pairs old keys with new keys, or lists
 * deleted keys. Each method queries the same four sources with the same arguments.
 */
using PantheonApi.Common;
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
    /// Loader for tables whose key is three string columns plus one DateTime column; one instance
    /// serves one table and one time window.
    /// </summary>
    public class PrimaryKeyChangeLoaderCharCharCharDateTime : PrimaryKeyChangeLoaderBase, IPrimaryKeyChangeLoader
    {
        /// <summary>
        /// No work happens here: the table name, the window bounds and the key definition are
        /// stored by the base class and are used unchanged by both load methods.
        /// </summary>
        public PrimaryKeyChangeLoaderCharCharCharDateTime(IPantheonChangeTrackingRepository localPkChangesRepository, IPantheonRemoteDataRepository centralDataRepository, string tableName, DateTimeOffset from, DateTimeOffset to, PrimaryKeyDefinitionData primaryKeyDefinition) 
            : base(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition)
        {
        }

        /// <summary>
        /// Makes four sequential awaited queries: local changes, local deletes, central changes,
        /// central deletes. Each loop writes to its own pair of collections on the result, keyed by
        /// the row's anQId, so local and central ids never share a collection.
        /// </summary>
        public async Task<MappedPrimaryKeyChanges> LoadPKChanges()
        {
            // One result object collects all four groups; an empty query leaves only its own
            // collections empty.
            var primaryKeyDataChanges = new MappedPrimaryKeyChanges();


            // DateTimeOffset.LocalDateTime converts both bounds to the machine's local time zone
            // and drops the offset, so the repository receives plain local DateTime values.
            var localPkChanges =
                await _localPkChangesRepository.GetPrimaryKeyStringStringStringDateTimeChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            foreach (tPA_PrimaryKeyStringStringStringDateTimeChanges localPkChange in localPkChanges)
            {
                // Every local change id starts mapped to -1, and this method never writes any
                // other value. For example, a row with anQId 7 adds 7 → -1 here, plus one old-key
                // entry and one new-key entry under 7.
                primaryKeyDataChanges.LocalToCentralChangeIdentityMap.Add(localPkChange.anQId, -1);

                // Definition gets its own copy via ToDictionary, so each PrimaryKeyData has a
                // separate dictionary object even though the copy holds the same values.
                PrimaryKeyData localOldPrimaryKeyData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value),
                };

                // Values are keyed by the column names stored in the change row, not by the
                // definition, so the four row column names are what identify each key part.
                localOldPrimaryKeyData.Values.Add(localPkChange.StringColumnName1, localPkChange.OldStringKey1);
                localOldPrimaryKeyData.Values.Add(localPkChange.StringColumnName2, localPkChange.OldStringKey2);
                localOldPrimaryKeyData.Values.Add(localPkChange.StringColumnName3, localPkChange.OldStringKey3);
                localOldPrimaryKeyData.Values.Add(localPkChange.DateTimeColumnName1, localPkChange.OldDateTimeKey1);


                // The old key is stored under the same anQId as the identity map entry, which lets
                // the map, the old key and the new key be matched up by that id.
                primaryKeyDataChanges.LocalOldPrimaryKeyValues.Add(localPkChange.anQId, localOldPrimaryKeyData);


                // A second, separate object is built for the new key, so the old and new values
                // stay independent.
                PrimaryKeyData localNewPrimaryKeyData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value),
                };

                localNewPrimaryKeyData.Values.Add(localPkChange.StringColumnName1, localPkChange.NewStringKey1);
                localNewPrimaryKeyData.Values.Add(localPkChange.StringColumnName2, localPkChange.NewStringKey2);
                localNewPrimaryKeyData.Values.Add(localPkChange.StringColumnName3, localPkChange.NewStringKey3);
                localNewPrimaryKeyData.Values.Add(localPkChange.DateTimeColumnName1, localPkChange.NewDateTimeKey1);

                // After this loop, each local change id appears once in the identity map, once
                // among the old keys and once among the new keys.
                primaryKeyDataChanges.LocalNewPrimaryKeyValues.Add(localPkChange.anQId, localNewPrimaryKeyData);
            }

            // Load LocalPrimaryKeyDeletes

            var localPkDeletes =
                await _localPkChangesRepository.GetPrimaryKeyStringStringStringDateTimeDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            foreach (tPA_PrimaryKeyStringStringStringDateTimeDeletes localPkDelete in localPkDeletes)
            {
                // Delete ids go into a map separate from the change ids, also starting at -1, so a
                // change and a delete with the same anQId do not collide.
                primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.Add(localPkDelete.anQId, -1);

                // A delete row has no old/new pair; its single set of key values is the key that
                // was removed.
                var localPkData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value),
                };

                localPkData.Values.Add(localPkDelete.StringColumnName1, localPkDelete.StringKey1);
                localPkData.Values.Add(localPkDelete.StringColumnName2, localPkDelete.StringKey2);
                localPkData.Values.Add(localPkDelete.StringColumnName3, localPkDelete.StringKey3);
                localPkData.Values.Add(localPkDelete.DateTimeColumnName1, localPkDelete.DateTimeKey1);

                // Deleted keys are stored under the delete's anQId, the same key as its identity
                // map entry.
                primaryKeyDataChanges.LocalDeletedPrimaryKeyValues.Add(localPkDelete.anQId, localPkData);
            }

            // Load CentralPrimaryKeyChanges

            var centralPkChanges =
                await _centralDataRepository.GetPrimaryKeyStringStringStringDateTimeChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            // The central rows have a different type from the local tPA_ rows but expose the same
            // column names and old and new values, so they are mapped the same way.
            foreach (PrimaryKeyStringStringStringDateTimeChanges centralPkChange in centralPkChanges)
            {
                // Central change ids go into their own map, separate from the local maps, starting
                // at -1.
                primaryKeyDataChanges.CentralToLocalChangeIdentityMap.Add(centralPkChange.anQId, -1);

                var centralOldPrimaryKeyData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value),
                };

                centralOldPrimaryKeyData.Values.Add(centralPkChange.StringColumnName1, centralPkChange.OldStringKey1);
                centralOldPrimaryKeyData.Values.Add(centralPkChange.StringColumnName2, centralPkChange.OldStringKey2);
                centralOldPrimaryKeyData.Values.Add(centralPkChange.StringColumnName3, centralPkChange.OldStringKey3);
                centralOldPrimaryKeyData.Values.Add(centralPkChange.DateTimeColumnName1, centralPkChange.OldDateTimeKey1);

                // The old central key is stored under the central anQId.
                primaryKeyDataChanges.CentralOldPrimaryKeyValues.Add(centralPkChange.anQId, centralOldPrimaryKeyData);

                var centralNewPrimaryKeyData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value),
                };

                centralNewPrimaryKeyData.Values.Add(centralPkChange.StringColumnName1, centralPkChange.NewStringKey1);
                centralNewPrimaryKeyData.Values.Add(centralPkChange.StringColumnName2, centralPkChange.NewStringKey2);
                centralNewPrimaryKeyData.Values.Add(centralPkChange.StringColumnName3, centralPkChange.NewStringKey3);
                centralNewPrimaryKeyData.Values.Add(centralPkChange.DateTimeColumnName1, centralPkChange.NewDateTimeKey1);

                // The new central key is stored under that same id, completing the old/new pair
                // for the central change.
                primaryKeyDataChanges.CentralNewPrimaryKeyValues.Add(centralPkChange.anQId, centralNewPrimaryKeyData);
            }

            // Load CentralPrimaryKeyDeletes

            var centralPkDeletes =
                await _centralDataRepository.GetPrimaryKeyStringStringStringDateTimeDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);


            foreach (PrimaryKeyStringStringStringDateTimeDeletes centralPkDelete in centralPkDeletes)
            {
                // Central delete ids also start at -1 in a map of their own.
                primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.Add(centralPkDelete.anQId, -1);

                var centralPkValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value),
                };

                centralPkValues.Values.Add(centralPkDelete.StringColumnName1, centralPkDelete.StringKey1);
                centralPkValues.Values.Add(centralPkDelete.StringColumnName2, centralPkDelete.StringKey2);
                centralPkValues.Values.Add(centralPkDelete.StringColumnName3, centralPkDelete.StringKey3);
                centralPkValues.Values.Add(centralPkDelete.DateTimeColumnName1, centralPkDelete.DateTimeKey1);


                // The last of the eight value collections is filled here; the four identity maps
                // were filled along the way.
                primaryKeyDataChanges.CentralDeletedPrimaryKeyValues.Add(centralPkDelete.anQId, centralPkValues);
            }

            // The result is returned only after all four queries have finished; an exception from
            // any query ends the method without a partial result.
            return primaryKeyDataChanges;
        }

        /// <summary>
        /// Makes the same four queries as LoadPKChanges, but in a different order (local changes,
        /// central changes, local deletes, central deletes) and without any anQId or identity maps.
        /// Changes become old→new pairs and deletes become plain lists of keys.
        /// </summary>
        public async Task<RegularPrimaryKeyChanges> LoadChanges()
        {
            // The result here holds only key values, so matching rows back to their source ids is
            // not possible from it.
            var primaryKeyDataChanges = new RegularPrimaryKeyChanges();

            var localPkChanges =
                await _localPkChangesRepository.GetPrimaryKeyStringStringStringDateTimeChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            foreach (tPA_PrimaryKeyStringStringStringDateTimeChanges localPkChange in localPkChanges)
            {
                // The key type is always the fixed StringStringStringDateTime value here, not the
                // type stored in the key definition as in LoadPKChanges.
                var localPkValuesOld = new PrimaryKeyData(PrimaryKeyType.StringStringStringDateTime);

                // The column definitions are added one by one from the definition's Values instead
                // of copying the whole dictionary; each new PrimaryKeyData repeats this loop.
                foreach (PrimaryKeyColumnDefinition pkColumnDefinition in _primaryKeyDefinition.Definition.Values)
                    localPkValuesOld.AddColumnDefinition(pkColumnDefinition);


                // AddValue is used here instead of writing to Values directly, again keyed by the
                // column names stored in the row.
                localPkValuesOld.AddValue(localPkChange.StringColumnName1, localPkChange.OldStringKey1);
                localPkValuesOld.AddValue(localPkChange.StringColumnName2, localPkChange.OldStringKey2);
                localPkValuesOld.AddValue(localPkChange.StringColumnName3, localPkChange.OldStringKey3);
                localPkValuesOld.AddValue(localPkChange.DateTimeColumnName1, localPkChange.OldDateTimeKey1);


                // The new key gets its own object and its own definition loop, so changes to one
                // side do not affect the other.
                var localPkValuesNew = new PrimaryKeyData(PrimaryKeyType.StringStringStringDateTime);

                foreach (PrimaryKeyColumnDefinition pkColumnDefinition in _primaryKeyDefinition.Definition.Values)
                    localPkValuesNew.AddColumnDefinition(pkColumnDefinition);


                localPkValuesNew.AddValue(localPkChange.StringColumnName1, localPkChange.NewStringKey1);
                localPkValuesNew.AddValue(localPkChange.StringColumnName2, localPkChange.NewStringKey2);
                localPkValuesNew.AddValue(localPkChange.StringColumnName3, localPkChange.NewStringKey3);
                localPkValuesNew.AddValue(localPkChange.DateTimeColumnName1, localPkChange.NewDateTimeKey1);

                // The old key is added together with its new key, so each local change becomes one
                // old→new pair.
                primaryKeyDataChanges.LocalPrimaryKeyChanges.Add(localPkValuesOld, localPkValuesNew);
            }


            // The central query uses the same table and local-time window as the local one.
            var centralPkChanges =
                await _centralDataRepository.GetPrimaryKeyStringStringStringDateTimeChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            foreach (PrimaryKeyStringStringStringDateTimeChanges centralPkChange in centralPkChanges)
            {
                var centralPkValuesOld = new PrimaryKeyData(PrimaryKeyType.StringStringStringDateTime);

                foreach (PrimaryKeyColumnDefinition pkColumnDefinition in _primaryKeyDefinition.Definition.Values)
                    centralPkValuesOld.AddColumnDefinition(pkColumnDefinition);


                centralPkValuesOld.AddValue(centralPkChange.StringColumnName1, centralPkChange.OldStringKey1);
                centralPkValuesOld.AddValue(centralPkChange.StringColumnName2, centralPkChange.OldStringKey2);
                centralPkValuesOld.AddValue(centralPkChange.StringColumnName3, centralPkChange.OldStringKey3);
                centralPkValuesOld.AddValue(centralPkChange.DateTimeColumnName1, centralPkChange.OldDateTimeKey1);

                var centralPkValuesNew = new PrimaryKeyData(PrimaryKeyType.StringStringStringDateTime);

                foreach (PrimaryKeyColumnDefinition pkColumnDefinition in _primaryKeyDefinition.Definition.Values)
                    centralPkValuesNew.AddColumnDefinition(pkColumnDefinition);

                centralPkValuesNew.AddValue(centralPkChange.StringColumnName1, centralPkChange.NewStringKey1);
                centralPkValuesNew.AddValue(centralPkChange.StringColumnName2, centralPkChange.NewStringKey2);
                centralPkValuesNew.AddValue(centralPkChange.StringColumnName3, centralPkChange.NewStringKey3);
                centralPkValuesNew.AddValue(centralPkChange.DateTimeColumnName1, centralPkChange.NewDateTimeKey1);

                // Central pairs go into their own collection, separate from the local pairs.
                primaryKeyDataChanges.CentralPrimaryKeyChanges.Add(centralPkValuesOld, centralPkValuesNew);
            }

            // Load LocalPrimaryKeyDeletes

            var localPkDeletes =
                await _localPkChangesRepository.GetPrimaryKeyStringStringStringDateTimeDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            // The local delete rows are read only after both change queries have run.
            foreach (tPA_PrimaryKeyStringStringStringDateTimeDeletes localPkDelete in localPkDeletes)
            {
                var localPkValues = new PrimaryKeyData(PrimaryKeyType.StringStringStringDateTime);

                foreach (PrimaryKeyColumnDefinition pkColumnDefinition in _primaryKeyDefinition.Definition.Values)
                    localPkValues.AddColumnDefinition(pkColumnDefinition);


                localPkValues.AddValue(localPkDelete.StringColumnName1, localPkDelete.StringKey1);
                localPkValues.AddValue(localPkDelete.StringColumnName2, localPkDelete.StringKey2);
                localPkValues.AddValue(localPkDelete.StringColumnName3, localPkDelete.StringKey3);
                localPkValues.AddValue(localPkDelete.DateTimeColumnName1, localPkDelete.DateTimeKey1);

                // A delete contributes only the removed key, with no pairing and no id.
                primaryKeyDataChanges.LocalPrimaryKeyDeletes.Add(localPkValues);
            }

            // Load CentralPrimaryKeyDeletes

            var centralPkDeletes =
                await _centralDataRepository.GetPrimaryKeyStringStringStringDateTimeDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);


            // The central deletes are the fourth and last query.
            foreach (PrimaryKeyStringStringStringDateTimeDeletes centralPkDelete in centralPkDeletes)
            {
                var centralPkValues = new PrimaryKeyData(PrimaryKeyType.StringStringStringDateTime);

                foreach (PrimaryKeyColumnDefinition pkColumnDefinition in _primaryKeyDefinition.Definition.Values)
                    centralPkValues.AddColumnDefinition(pkColumnDefinition);


                centralPkValues.AddValue(centralPkDelete.StringColumnName1, centralPkDelete.StringKey1);
                centralPkValues.AddValue(centralPkDelete.StringColumnName2, centralPkDelete.StringKey2);
                centralPkValues.AddValue(centralPkDelete.StringColumnName3, centralPkDelete.StringKey3);
                centralPkValues.AddValue(centralPkDelete.DateTimeColumnName1, centralPkDelete.DateTimeKey1);

                // Central deleted keys go into a list separate from the local deletes.
                primaryKeyDataChanges.CentralPrimaryKeyDeletes.Add(centralPkValues);
            }

            // If all four queries return no rows, the result is returned with every collection
            // empty.
            return primaryKeyDataChanges;
        }
    }
}
