/*
 * Gathers, for one table whose primary key is one string column plus one int column, the key
 * updates and key deletes recorded between two instants in a local change-tracking store and in a
 * central remote store. The constructor only hands its arguments to the base class, whose fields
 * both public methods read. LoadPKChanges stores every row under its anQId, with old and new keys
 * in separate maps and a -1 placeholder in matching identity maps. LoadChanges instead pairs each
 * old key directly with its new key and lists deleted keys. Each method queries the repositories
 * itself, so they can be called in either order or alone.
 */
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonApi.Managers.Helpers;
using PantheonSync.Common.Enumerations;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Helpers
{
    /// <summary>
    /// Handles only the string-plus-int key shape, so every value pair read below uses the first
    /// string column and the first int column of each row.
    /// </summary>
    public class PrimaryKeyChangeLoaderCharInt : PrimaryKeyChangeLoaderBase, IPrimaryKeyChangeLoader
    {
        /// <summary>
        /// No work happens here; the repositories, table name, time window and key definition are
        /// stored by the base class and used by both load methods.
        /// </summary>
        public PrimaryKeyChangeLoaderCharInt(IPantheonChangeTrackingRepository localPkChangesRepository,
            IPantheonRemoteDataRepository centralDataRepository,
            string tableName,
            DateTimeOffset from,
            DateTimeOffset to,
            PrimaryKeyDefinitionData primaryKeyDefinition) : base(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition)
        {
        }

        /// <summary>
        /// Fetches all four result sets before building anything, then turns each row into
        /// PrimaryKeyData objects keyed by the row's anQId; an empty result set simply leaves its
        /// matching maps empty.
        /// </summary>
        public async Task<MappedPrimaryKeyChanges> LoadPKChanges()
        {
            var primaryKeyDataChanges = new MappedPrimaryKeyChanges();

            // LocalDateTime converts each bound to the machine's local time zone, so an instant of
            // 10:00 at offset +00:00 is passed as 12:00 on a host running at UTC+2.
            var localPkChanges = await _localPkChangesRepository.GetPrimaryKeyStringIntChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            var localPkDeletes = await _localPkChangesRepository.GetPrimaryKeyStringIntDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            var centralPkChanges = await _centralDataRepository.GetPrimaryKeyStringIntChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            var centralPkDeletes = await _centralDataRepository.GetPrimaryKeyStringIntDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            // For each local key update, the anQId goes into the identity map with -1, which
            // nothing in this class replaces, and the same anQId indexes both the old and the new
            // key values.
            foreach (var localPkChange in localPkChanges)
            {
                //Detect the change
                primaryKeyDataChanges.LocalToCentralChangeIdentityMap.Add(localPkChange.anQId, -1);

                //Old Data
                var oldPkData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                // Each object gets its own copy of the definition dictionary through ToDictionary
                // rather than sharing the one on the key definition; key values are written
                // straight into Values under the column names carried on the row.
                oldPkData.Values.Add(localPkChange.StringColumnName1, localPkChange.OldStringKey1);
                oldPkData.Values.Add(localPkChange.IntColumnName1, localPkChange.OldIntKey1);
                // Old and new key data go into separate maps that share the anQId as key, so a
                // consumer matches before and after values by looking up the same anQId in both.
                primaryKeyDataChanges.LocalOldPrimaryKeyValues.Add(localPkChange.anQId, oldPkData);

                //New Data
                var newPkData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                newPkData.Values.Add(localPkChange.StringColumnName1, localPkChange.NewStringKey1);
                newPkData.Values.Add(localPkChange.IntColumnName1, localPkChange.NewIntKey1);
                primaryKeyDataChanges.LocalNewPrimaryKeyValues.Add(localPkChange.anQId, newPkData);
            }
            // Deletes carry a single key value per row, so only one PrimaryKeyData is built,
            // stored under the anQId in the delete map and given -1 in the delete identity map.
            foreach (var localPkDelete in localPkDeletes)
            {
                //Detect the change
                primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.Add(localPkDelete.anQId, -1);

                //Deleted Data
                var deletedPkData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                deletedPkData.Values.Add(localPkDelete.StringColumnName1, localPkDelete.StringKey1);
                deletedPkData.Values.Add(localPkDelete.IntColumnName1, localPkDelete.IntKey1);
                primaryKeyDataChanges.LocalDeletedPrimaryKeyValues.Add(localPkDelete.anQId, deletedPkData);
            }
            // Central updates and deletes mirror the two local loops, differing only in which
            // Central maps receive the entries.
            foreach (var centralPkChange in centralPkChanges)
            {
                //Detect the change
                primaryKeyDataChanges.CentralToLocalChangeIdentityMap.Add(centralPkChange.anQId, -1);

                //Old Data
                var oldPkData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                oldPkData.Values.Add(centralPkChange.StringColumnName1, centralPkChange.OldStringKey1);
                oldPkData.Values.Add(centralPkChange.IntColumnName1, centralPkChange.OldIntKey1);
                primaryKeyDataChanges.CentralOldPrimaryKeyValues.Add(centralPkChange.anQId, oldPkData);

                //New Data
                var newPkData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                newPkData.Values.Add(centralPkChange.StringColumnName1, centralPkChange.NewStringKey1);
                newPkData.Values.Add(centralPkChange.IntColumnName1, centralPkChange.NewIntKey1);
                primaryKeyDataChanges.CentralNewPrimaryKeyValues.Add(centralPkChange.anQId, newPkData);
            }
            foreach (var centralPkDelete in centralPkDeletes)
            {
                //Detect the change
                primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.Add(centralPkDelete.anQId, -1);

                //Deleted Data
                var deletedPkData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                deletedPkData.Values.Add(centralPkDelete.StringColumnName1, centralPkDelete.StringKey1);
                deletedPkData.Values.Add(centralPkDelete.IntColumnName1, centralPkDelete.IntKey1);
                primaryKeyDataChanges.CentralDeletedPrimaryKeyValues.Add(centralPkDelete.anQId, deletedPkData);
            }

            // The four sets are filled independently, with no cross-check, so local and central
            // entries stay in separate maps even when they share an anQId.
            return primaryKeyDataChanges;
        }

        /// <summary>
        /// Builds the same information without anQIds: each update becomes an old-key-to-new-key
        /// entry and each delete a single key. The key type is fixed to CharInt here rather than
        /// read from the definition as LoadPKChanges does.
        /// </summary>
        public async Task<RegularPrimaryKeyChanges> LoadChanges()
        {
            var primaryKeyDataChanges = new RegularPrimaryKeyChanges();

            // Only the update sets are fetched here; the delete sets are requested later, after
            // both update loops have run.
            var localPkChanges = await _localPkChangesRepository.GetPrimaryKeyStringIntChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            var centralPkChanges = await _centralDataRepository.GetPrimaryKeyStringIntChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            foreach (var localPkChange in localPkChanges)
            {
                //Old Data
                var oldPkData = new PrimaryKeyData(PrimaryKeyType.CharInt);
                // Every column definition is registered through AddColumnDefinition before any
                // value is added, iterating only the definition's values and ignoring its keys.
                foreach (var tPkColumn in _primaryKeyDefinition.Definition.Values)
                {
                    oldPkData.AddColumnDefinition(tPkColumn);
                }
                // Values go through AddValue rather than being written to Values directly; the
                // row's old string and int keys fill the two columns named on that row.
                oldPkData.AddValue(localPkChange.StringColumnName1, localPkChange.OldStringKey1);
                oldPkData.AddValue(localPkChange.IntColumnName1, localPkChange.OldIntKey1);

                //New Data
                var newPkData = new PrimaryKeyData(PrimaryKeyType.CharInt);
                foreach (var tPkColumn in _primaryKeyDefinition.Definition.Values)
                {
                    newPkData.AddColumnDefinition(tPkColumn);
                }
                newPkData.AddValue(localPkChange.StringColumnName1, localPkChange.NewStringKey1);
                newPkData.AddValue(localPkChange.IntColumnName1, localPkChange.NewIntKey1);
                // The old key object is the entry's key and the new key object its value, so each
                // update is stored as one old-to-new pair.
                primaryKeyDataChanges.LocalPrimaryKeyChanges.Add(oldPkData, newPkData);
            }
            // Central updates repeat the local steps and land in CentralPrimaryKeyChanges.
            foreach (var centralPkChange in centralPkChanges)
            {
                //Old Data
                var oldPkData = new PrimaryKeyData(PrimaryKeyType.CharInt);
                foreach (var tPkColumn in _primaryKeyDefinition.Definition.Values)
                {
                    oldPkData.AddColumnDefinition(tPkColumn);
                }
                oldPkData.AddValue(centralPkChange.StringColumnName1, centralPkChange.OldStringKey1);
                oldPkData.AddValue(centralPkChange.IntColumnName1, centralPkChange.OldIntKey1);

                //New Data
                var newPkData = new PrimaryKeyData(PrimaryKeyType.CharInt);
                foreach (var tPkColumn in _primaryKeyDefinition.Definition.Values)
                {
                    newPkData.AddColumnDefinition(tPkColumn);
                }
                newPkData.AddValue(centralPkChange.StringColumnName1, centralPkChange.NewStringKey1);
                newPkData.AddValue(centralPkChange.IntColumnName1, centralPkChange.NewIntKey1);
                primaryKeyDataChanges.CentralPrimaryKeyChanges.Add(oldPkData, newPkData);
            }

            // Deletes for both stores are read only at this point, after all update pairs are
            // built.
            var localPkDeletes = await _localPkChangesRepository.GetPrimaryKeyStringIntDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            var centralPkDeletes = await _centralDataRepository.GetPrimaryKeyStringIntDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            // Each deleted key becomes one PrimaryKeyData holding the full column definition and
            // the row's string and int key values, added to LocalPrimaryKeyDeletes.
            foreach (var localPkDelete in localPkDeletes)
            {
                var pkData = new PrimaryKeyData(PrimaryKeyType.CharInt);
                foreach (var tPkColumn in _primaryKeyDefinition.Definition.Values)
                {
                    pkData.AddColumnDefinition(tPkColumn);
                }
                pkData.AddValue(localPkDelete.StringColumnName1, localPkDelete.StringKey1);
                pkData.AddValue(localPkDelete.IntColumnName1, localPkDelete.IntKey1);
                primaryKeyDataChanges.LocalPrimaryKeyDeletes.Add(pkData);
            }
            // Central deletes follow the same steps and go to CentralPrimaryKeyDeletes.
            foreach (var centralPkDelete in centralPkDeletes)
            {
                var pkData = new PrimaryKeyData(PrimaryKeyType.CharInt);
                foreach (var tPkColumn in _primaryKeyDefinition.Definition.Values)
                {
                    pkData.AddColumnDefinition(tPkColumn);
                }
                pkData.AddValue(centralPkDelete.StringColumnName1, centralPkDelete.StringKey1);
                pkData.AddValue(centralPkDelete.IntColumnName1, centralPkDelete.IntKey1);
                primaryKeyDataChanges.CentralPrimaryKeyDeletes.Add(pkData);
            }

            // When every repository returns nothing, the returned object carries its four
            // collections with no entries added.
            return primaryKeyDataChanges;
        }
    }
}
