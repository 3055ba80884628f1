/*
 * Reads primary key changes and deletions for one table, limited to a time window, from a local
 * change-tracking repository and a central remote repository, for keys made of two string columns
 * and one date-time column. Both public methods run four awaited queries one after another and
 * turn each returned row into PrimaryKeyData objects whose values are keyed by column names
 * carried on the row. LoadPKChanges files them by each row's anQId in a MappedPrimaryKeyChanges,
 * while LoadChanges collects old-to-new pairs and delete lists in a RegularPrimaryKeyChanges.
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
    /// Column names come from each returned row, not from this class; it fixes only the key shape
    /// of two strings plus one date-time.
    /// </summary>
    public class PrimaryKeyChangeLoaderCharCharDateTime : PrimaryKeyChangeLoaderBase, IPrimaryKeyChangeLoader
    {
        /// <summary>
        /// Does no work of its own; every argument goes unchanged to the base constructor, and
        /// nothing is queried until a load method is called.
        /// </summary>
        public PrimaryKeyChangeLoaderCharCharDateTime(IPantheonChangeTrackingRepository localPkChangesRepository,
            IPantheonRemoteDataRepository centralDataRepository, string tableName, DateTimeOffset from, DateTimeOffset to,
            PrimaryKeyDefinitionData primaryKeyDefinition) : base(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition) { }

        /// <summary>
        /// Builds the result in four passes: local changes, local deletes, central changes, central
        /// deletes. Each row gets an identity-map entry under its anQId set to -1 plus one or two
        /// PrimaryKeyData objects stored under that same anQId, so callers join the maps on anQId.
        /// An empty query result leaves its maps empty.
        /// </summary>
        public async Task<MappedPrimaryKeyChanges> LoadPKChanges()
        {
            var primaryKeyDataChanges = new MappedPrimaryKeyChanges();

            // DateTimeOffset.LocalDateTime converts both window ends to the machine's time zone
            // before querying, e.g. 12:00 +00:00 becomes 14:00 on a machine at +02:00.
            var localChanges = await _localPkChangesRepository.GetPrimaryKeyStringStringDateTimeChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var change in localChanges)
            {
                //string
                primaryKeyDataChanges.LocalToCentralChangeIdentityMap.Add(change.anQId, -1);
                //old keys
                var LocalOldPrimaryKeyValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                // ToDictionary above gives each PrimaryKeyData a new definition dictionary of its
                // own, so editing one object's Definition leaves _primaryKeyDefinition and the
                // other objects untouched; the entries are the same def.Value items.
                LocalOldPrimaryKeyValues.Values.Add(change.StringColumnName1, change.OldStringKey1);
                LocalOldPrimaryKeyValues.Values.Add(change.StringColumnName2, change.OldStringKey2);
                LocalOldPrimaryKeyValues.Values.Add(change.DateTimeColumnName1, change.OldDateTimeKey1);
                // Old and new key sets for one row sit under the same anQId in separate maps, so
                // the pair is found by looking that id up in both.
                primaryKeyDataChanges.LocalOldPrimaryKeyValues.Add(change.anQId, LocalOldPrimaryKeyValues);
                //new keys
                var LocalNewPrimaryKeyValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value),
                };
                // Same column names as the old keys but with post-change values, so the two sets
                // line up column by column.
                LocalNewPrimaryKeyValues.Values.Add(change.StringColumnName1, change.NewStringKey1);
                LocalNewPrimaryKeyValues.Values.Add(change.StringColumnName2, change.NewStringKey2);
                LocalNewPrimaryKeyValues.Values.Add(change.DateTimeColumnName1, change.NewDateTimeKey1);
                primaryKeyDataChanges.LocalNewPrimaryKeyValues.Add(change.anQId, LocalNewPrimaryKeyValues);
            }

            //LocalChangeDeletes
            var localDeletes = await _localPkChangesRepository.GetPrimaryKeyStringStringDateTimeDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            // A delete row carries a single set of key values, so it yields one PrimaryKeyData and
            // its identity entry goes to the delete map, not the change map.
            foreach (var delete in localDeletes)
            {
                //string
                primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.Add(delete.anQId, -1);
                //values
                var LocalDeletedPrimaryKeyValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                LocalDeletedPrimaryKeyValues.Values.Add(delete.StringColumnName1, delete.StringKey1);
                LocalDeletedPrimaryKeyValues.Values.Add(delete.StringColumnName2, delete.StringKey2);
                LocalDeletedPrimaryKeyValues.Values.Add(delete.DateTimeColumnName1, delete.DateTimeKey1);
                primaryKeyDataChanges.LocalDeletedPrimaryKeyValues.Add(delete.anQId, LocalDeletedPrimaryKeyValues);
            }

            // Same method, table name and window as the local query, and the rows are read through
            // the same fields; only the target maps differ.
            var centralChanges = await _centralDataRepository.GetPrimaryKeyStringStringDateTimeChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var change in centralChanges)
            {
                //string
                primaryKeyDataChanges.CentralToLocalChangeIdentityMap.Add(change.anQId, -1);
                //old keys
                var CentralOldPrimaryKeyValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                CentralOldPrimaryKeyValues.Values.Add(change.StringColumnName1, change.OldStringKey1);
                CentralOldPrimaryKeyValues.Values.Add(change.StringColumnName2, change.OldStringKey2);
                CentralOldPrimaryKeyValues.Values.Add(change.DateTimeColumnName1, change.OldDateTimeKey1);
                primaryKeyDataChanges.CentralOldPrimaryKeyValues.Add(change.anQId, CentralOldPrimaryKeyValues);
                //new keys
                var CentralNewPrimaryKeyValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value),
                };
                CentralNewPrimaryKeyValues.Values.Add(change.StringColumnName1, change.NewStringKey1);
                CentralNewPrimaryKeyValues.Values.Add(change.StringColumnName2, change.NewStringKey2);
                CentralNewPrimaryKeyValues.Values.Add(change.DateTimeColumnName1, change.NewDateTimeKey1);
                primaryKeyDataChanges.CentralNewPrimaryKeyValues.Add(change.anQId, CentralNewPrimaryKeyValues);
            }

            //CentralChangeDeletes
            var centralDeletes = await _centralDataRepository.GetPrimaryKeyStringStringDateTimeDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var delete in centralDeletes)
            {
                //string
                primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.Add(delete.anQId, -1);
                //values
                var CentralDeletedPrimaryKeyValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value)
                };
                CentralDeletedPrimaryKeyValues.Values.Add(delete.StringColumnName1, delete.StringKey1);
                CentralDeletedPrimaryKeyValues.Values.Add(delete.StringColumnName2, delete.StringKey2);
                CentralDeletedPrimaryKeyValues.Values.Add(delete.DateTimeColumnName1, delete.DateTimeKey1);
                primaryKeyDataChanges.CentralDeletedPrimaryKeyValues.Add(delete.anQId, CentralDeletedPrimaryKeyValues);
            }
            // The -1 entries in all four identity maps are not replaced here.
            return primaryKeyDataChanges;
        }

        /// <summary>
        /// Reads the same four result sets as LoadPKChanges, in the order local changes, central
        /// changes, local deletes, central deletes, and keeps no anQId: changes become old-to-new
        /// pairs and deletes become plain key lists. Keys are built through AddColumnDefinition and
        /// AddValue instead of filling Definition and Values directly.
        /// </summary>
        public async Task<RegularPrimaryKeyChanges> LoadChanges()
        {
            var primaryKeyDataChanges = new RegularPrimaryKeyChanges();

            var localChanges = await _localPkChangesRepository.GetPrimaryKeyStringStringDateTimeChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var change in localChanges)
            {
                //old keys
                var oldKeys = new PrimaryKeyData(PrimaryKeyType.Composite3001);
                // The key type is fixed to Composite3001 here, not taken from the definition, and
                // only the definition's values are passed on, not its dictionary keys.
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    oldKeys.AddColumnDefinition(def);
                }
                // Values are keyed by the column names carried on the row, with the date-time key
                // added after the two strings.
                oldKeys.AddValue(change.StringColumnName1, change.OldStringKey1);
                oldKeys.AddValue(change.StringColumnName2, change.OldStringKey2);
                oldKeys.AddValue(change.DateTimeColumnName1, change.OldDateTimeKey1);

                //new keys
                var newKeys = new PrimaryKeyData(PrimaryKeyType.Composite3001);
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    newKeys.AddColumnDefinition(def);
                }
                newKeys.AddValue(change.StringColumnName1, change.NewStringKey1);
                newKeys.AddValue(change.StringColumnName2, change.NewStringKey2);
                newKeys.AddValue(change.DateTimeColumnName1, change.NewDateTimeKey1);

                // Old keys are the entry's key and new keys its value, so each row becomes one
                // pair in LocalPrimaryKeyChanges.
                primaryKeyDataChanges.LocalPrimaryKeyChanges.Add(oldKeys, newKeys);
            }

            // Central changes are read before any deletes, unlike LoadPKChanges; each query fills
            // only its own collection.
            var centralChanges = await _centralDataRepository.GetPrimaryKeyStringStringDateTimeChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var change in centralChanges)
            {
                //old keys
                var oldKeys = new PrimaryKeyData(PrimaryKeyType.Composite3001);
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    oldKeys.AddColumnDefinition(def);
                }
                oldKeys.AddValue(change.StringColumnName1, change.OldStringKey1);
                oldKeys.AddValue(change.StringColumnName2, change.OldStringKey2);
                oldKeys.AddValue(change.DateTimeColumnName1, change.OldDateTimeKey1);

                //new keys
                var newKeys = new PrimaryKeyData(PrimaryKeyType.Composite3001);
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    newKeys.AddColumnDefinition(def);
                }
                newKeys.AddValue(change.StringColumnName1, change.NewStringKey1);
                newKeys.AddValue(change.StringColumnName2, change.NewStringKey2);
                newKeys.AddValue(change.DateTimeColumnName1, change.NewDateTimeKey1);

                // Central rows use the same old-to-new pairing as local rows.
                primaryKeyDataChanges.CentralPrimaryKeyChanges.Add(oldKeys, newKeys);
            }

            //LocalChangeDeletes
            var localDeletes = await _localPkChangesRepository.GetPrimaryKeyStringStringDateTimeDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            // Each delete row yields one key set, built like the old keys above but from the row's
            // single set of key columns.
            foreach (var delete in localDeletes)
            {
                var keys = new PrimaryKeyData(PrimaryKeyType.Composite3001);
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    keys.AddColumnDefinition(def);
                }
                keys.AddValue(delete.StringColumnName1, delete.StringKey1);
                keys.AddValue(delete.StringColumnName2, delete.StringKey2);
                keys.AddValue(delete.DateTimeColumnName1, delete.DateTimeKey1);
                // Deletes are kept as key sets with no id attached.
                primaryKeyDataChanges.LocalPrimaryKeyDeletes.Add(keys);
            }

            var centralDeletes = await _centralDataRepository.GetPrimaryKeyStringStringDateTimeDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var delete in centralDeletes)
            {
                var keys = new PrimaryKeyData(PrimaryKeyType.Composite3001);
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    keys.AddColumnDefinition(def);
                }
                keys.AddValue(delete.StringColumnName1, delete.StringKey1);
                keys.AddValue(delete.StringColumnName2, delete.StringKey2);
                keys.AddValue(delete.DateTimeColumnName1, delete.DateTimeKey1);
                primaryKeyDataChanges.CentralPrimaryKeyDeletes.Add(keys);
            }
            // All four collections return together in one object, whichever side produced each
            // row.
            return primaryKeyDataChanges;
        }
    }
}
