/*
 * Reads primary-key updates and deletions for one table within a time window from a local
 * change-tracking repository and a central data repository. Each row holds a key made of three
 * strings, an int and a DateTime, and is turned into PrimaryKeyData objects. LoadPKChanges files
 * those objects by the row's change id and also seeds identity maps between local and central
 * change ids. LoadChanges drops the ids and simply pairs old keys with new keys and lists deleted
 * keys. Both methods read the table name, window and key definition the base class holds from
 * construction, and each builds a fresh result from four awaited queries.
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
    /// Helper class to load primary key changes from database into PrimaryKeyData contract object
    /// </summary>
    public class PrimaryKeyChangeLoaderCharCharCharIntDateTime : PrimaryKeyChangeLoaderBase, IPrimaryKeyChangeLoader
    {
        /// <summary>
        /// All state is handed to the base class; both load methods below read it back through the
        /// inherited fields _localPkChangesRepository, _centralDataRepository, _tableName, _from,
        /// _to and _primaryKeyDefinition.
        /// </summary>
        public PrimaryKeyChangeLoaderCharCharCharIntDateTime(
            IPantheonChangeTrackingRepository localPkChangesRepository,
            IPantheonRemoteDataRepository centralDataRepository,
            String tableName,
            DateTimeOffset from,
            DateTimeOffset to,
            PrimaryKeyDefinitionData primaryKeyDefinition)
            : base(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition)
        { }

        /// <summary>
        /// Builds MappedPrimaryKeyChanges with every collection keyed by the row's anQId, so the
        /// old key, new key and identity-map entry for one change can be found by the same id.
        /// Because it is declared with new rather than override, a caller holding a
        /// PrimaryKeyChangeLoaderBase reference runs the base version, not this one.
        /// </summary>
        public new async Task<MappedPrimaryKeyChanges> LoadPKChanges()
        {
            // If all four queries return no rows, this object is returned with nothing added to
            // it.
            var primaryKeyDataChanges = new MappedPrimaryKeyChanges();

            // The window bounds are converted with LocalDateTime, so the repository gets them in
            // the server's local time zone with the offset dropped; a bound of 10:00+02:00 on a
            // machine running in UTC becomes 08:00.
            foreach (tPA_PrimaryKeyStringStringStringIntDateTimeChanges localPkChange in await _localPkChangesRepository.GetPrimaryKeyStringStringStringIntDateTimeChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                // Every local change id starts mapped to -1; nothing in this method replaces that
                // value with a central id.
                primaryKeyDataChanges.LocalToCentralChangeIdentityMap.Add(localPkChange.anQId, -1);

                // Each PrimaryKeyData gets its own copy of the key definition via ToDictionary, so
                // later edits to one object's Definition cannot reach the shared
                // _primaryKeyDefinition or any sibling object.
                var localOldPrimaryKeyData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                localOldPrimaryKeyData.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                // The column names come from the change row itself, not from the definition, so
                // the Values keys follow whatever names the repository returned; a row with old
                // keys "A", "B", "C", 1 and a date gives five entries under the row's five column
                // names.
                localOldPrimaryKeyData.Values.Add(localPkChange.StringColumnName1, localPkChange.OldStringKey1);
                localOldPrimaryKeyData.Values.Add(localPkChange.StringColumnName2, localPkChange.OldStringKey2);
                localOldPrimaryKeyData.Values.Add(localPkChange.StringColumnName3, localPkChange.OldStringKey3);
                localOldPrimaryKeyData.Values.Add(localPkChange.IntColumnName1, localPkChange.OldIntKey1);
                localOldPrimaryKeyData.Values.Add(localPkChange.DateTimeColumnName1, localPkChange.OldDateTimeKey1);
                // Keyed by the same anQId as the identity-map entry above, which lets the old key,
                // new key and mapping be looked up together.
                primaryKeyDataChanges.LocalOldPrimaryKeyValues.Add(localPkChange.anQId, localOldPrimaryKeyData);

                // Built the same way as the old key but filled from the New* columns, so the two
                // objects differ only in their values.
                var localNewPrimaryKeyData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                localNewPrimaryKeyData.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                localNewPrimaryKeyData.Values.Add(localPkChange.StringColumnName1, localPkChange.NewStringKey1);
                localNewPrimaryKeyData.Values.Add(localPkChange.StringColumnName2, localPkChange.NewStringKey2);
                localNewPrimaryKeyData.Values.Add(localPkChange.StringColumnName3, localPkChange.NewStringKey3);
                localNewPrimaryKeyData.Values.Add(localPkChange.IntColumnName1, localPkChange.NewIntKey1);
                localNewPrimaryKeyData.Values.Add(localPkChange.DateTimeColumnName1, localPkChange.NewDateTimeKey1);
                primaryKeyDataChanges.LocalNewPrimaryKeyValues.Add(localPkChange.anQId, localNewPrimaryKeyData);
            }

            // A deletion carries a single set of key values, so only one PrimaryKeyData is built
            // per row.
            foreach (tPA_PrimaryKeyStringStringStringIntDateTimeDeletes localPkDeletion in await _localPkChangesRepository.GetPrimaryKeyStringStringStringIntDateTimeDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                // Deleted ids are seeded with -1 in a map of their own, kept apart from the change
                // map filled above.
                primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.Add(localPkDeletion.anQId, -1);

                var localDeletedPrimaryKeyData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                localDeletedPrimaryKeyData.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                localDeletedPrimaryKeyData.Values.Add(localPkDeletion.StringColumnName1, localPkDeletion.StringKey1);
                localDeletedPrimaryKeyData.Values.Add(localPkDeletion.StringColumnName2, localPkDeletion.StringKey2);
                localDeletedPrimaryKeyData.Values.Add(localPkDeletion.StringColumnName3, localPkDeletion.StringKey3);
                localDeletedPrimaryKeyData.Values.Add(localPkDeletion.IntColumnName1, localPkDeletion.IntKey1);
                localDeletedPrimaryKeyData.Values.Add(localPkDeletion.DateTimeColumnName1, localPkDeletion.DateTimeKey1);
                primaryKeyDataChanges.LocalDeletedPrimaryKeyValues.Add(localPkDeletion.anQId, localDeletedPrimaryKeyData);
            }

            // Central rows come as a different row type from the central repository but expose the
            // same columns, and are queried with the same table name and window as the local ones.
            foreach (PrimaryKeyStringStringStringIntDateTimeChanges centralPkChange in await _centralDataRepository.GetPrimaryKeyStringStringStringIntDateTimeChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                // Mirrors the local seeding in the other direction: each central change id is
                // stored with -1.
                primaryKeyDataChanges.CentralToLocalChangeIdentityMap.Add(centralPkChange.anQId, -1);

                var centralOldPrimaryKeyData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                centralOldPrimaryKeyData.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                centralOldPrimaryKeyData.Values.Add(centralPkChange.StringColumnName1, centralPkChange.OldStringKey1);
                centralOldPrimaryKeyData.Values.Add(centralPkChange.StringColumnName2, centralPkChange.OldStringKey2);
                centralOldPrimaryKeyData.Values.Add(centralPkChange.StringColumnName3, centralPkChange.OldStringKey3);
                centralOldPrimaryKeyData.Values.Add(centralPkChange.IntColumnName1, centralPkChange.OldIntKey1);
                centralOldPrimaryKeyData.Values.Add(centralPkChange.DateTimeColumnName1, centralPkChange.OldDateTimeKey1);
                primaryKeyDataChanges.CentralOldPrimaryKeyValues.Add(centralPkChange.anQId, centralOldPrimaryKeyData);

                var centralNewPrimaryKeyData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                centralNewPrimaryKeyData.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                centralNewPrimaryKeyData.Values.Add(centralPkChange.StringColumnName1, centralPkChange.NewStringKey1);
                centralNewPrimaryKeyData.Values.Add(centralPkChange.StringColumnName2, centralPkChange.NewStringKey2);
                centralNewPrimaryKeyData.Values.Add(centralPkChange.StringColumnName3, centralPkChange.NewStringKey3);
                centralNewPrimaryKeyData.Values.Add(centralPkChange.IntColumnName1, centralPkChange.NewIntKey1);
                centralNewPrimaryKeyData.Values.Add(centralPkChange.DateTimeColumnName1, centralPkChange.NewDateTimeKey1);
                primaryKeyDataChanges.CentralNewPrimaryKeyValues.Add(centralPkChange.anQId, centralNewPrimaryKeyData);
            }

            // Last of the four queries; each one is awaited before the next starts, so they never
            // overlap.
            foreach (PrimaryKeyStringStringStringIntDateTimeDeletes centralPkDeletion in await _centralDataRepository.GetPrimaryKeyStringStringStringIntDateTimeDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.Add(centralPkDeletion.anQId, -1);

                var centralDeletedPrimaryKeyData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                centralDeletedPrimaryKeyData.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                centralDeletedPrimaryKeyData.Values.Add(centralPkDeletion.StringColumnName1, centralPkDeletion.StringKey1);
                centralDeletedPrimaryKeyData.Values.Add(centralPkDeletion.StringColumnName2, centralPkDeletion.StringKey2);
                centralDeletedPrimaryKeyData.Values.Add(centralPkDeletion.StringColumnName3, centralPkDeletion.StringKey3);
                centralDeletedPrimaryKeyData.Values.Add(centralPkDeletion.IntColumnName1, centralPkDeletion.IntKey1);
                centralDeletedPrimaryKeyData.Values.Add(centralPkDeletion.DateTimeColumnName1, centralPkDeletion.DateTimeKey1);
                primaryKeyDataChanges.CentralDeletedPrimaryKeyValues.Add(centralPkDeletion.anQId, centralDeletedPrimaryKeyData);
            }

            // The returned object holds six filled collections: old, new and deleted keys for each
            // side, plus the four identity maps.
            return primaryKeyDataChanges;
        }

        /// <summary>
        /// Load changes without IdentityMap already incorporated inside PrimaryKeyDefinitions.
        /// </summary>
        public new async Task<RegularPrimaryKeyChanges> LoadChanges()
        {
            // Unlike LoadPKChanges, this builds RegularPrimaryKeyChanges with no anQId and no
            // identity maps: changes become old-key to new-key pairs and deletes a plain list of
            // keys. It is also declared with new, so a PrimaryKeyChangeLoaderBase reference
            // reaches the base version instead.
            var primaryKeyDataChanges = new RegularPrimaryKeyChanges();

            // The same local query as in LoadPKChanges runs again here, so calling both methods
            // reads the window twice; this method queries in the order local changes, central
            // changes, local deletes, central deletes.
            foreach (tPA_PrimaryKeyStringStringStringIntDateTimeChanges localPkChange in await _localPkChangesRepository.GetPrimaryKeyStringStringStringIntDateTimeChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                // The key type is fixed to String_String_String_Int_DateTime here, whereas
                // LoadPKChanges takes it from _primaryKeyDefinition.PrimaryKeyType.
                var localOldPrimaryKeyData = new PrimaryKeyData(PrimaryKeyType.String_String_String_Int_DateTime);
                // Column definitions are added one at a time through AddColumnDefinition instead
                // of copying the dictionary, so only the definition values are passed on and the
                // object builds its own Definition from them.
                foreach(var keyDef in _primaryKeyDefinition.Definition.Values)
                {
                    localOldPrimaryKeyData.AddColumnDefinition(keyDef);
                }
                // AddValue is used here, where LoadPKChanges writes into Values directly; the
                // column names still come from the row.
                localOldPrimaryKeyData.AddValue(localPkChange.StringColumnName1, localPkChange.OldStringKey1);
                localOldPrimaryKeyData.AddValue(localPkChange.StringColumnName2, localPkChange.OldStringKey2);
                localOldPrimaryKeyData.AddValue(localPkChange.StringColumnName3, localPkChange.OldStringKey3);
                localOldPrimaryKeyData.AddValue(localPkChange.IntColumnName1, localPkChange.OldIntKey1);
                localOldPrimaryKeyData.AddValue(localPkChange.DateTimeColumnName1, localPkChange.OldDateTimeKey1);

                var localNewPrimaryKeyData = new PrimaryKeyData(PrimaryKeyType.String_String_String_Int_DateTime);
                foreach (var keyDef in _primaryKeyDefinition.Definition.Values)
                {
                    localNewPrimaryKeyData.AddColumnDefinition(keyDef);
                }
                localNewPrimaryKeyData.AddValue(localPkChange.StringColumnName1, localPkChange.NewStringKey1);
                localNewPrimaryKeyData.AddValue(localPkChange.StringColumnName2, localPkChange.NewStringKey2);
                localNewPrimaryKeyData.AddValue(localPkChange.StringColumnName3, localPkChange.NewStringKey3);
                localNewPrimaryKeyData.AddValue(localPkChange.IntColumnName1, localPkChange.NewIntKey1);
                localNewPrimaryKeyData.AddValue(localPkChange.DateTimeColumnName1, localPkChange.NewDateTimeKey1);
                // The old key object is the entry key and the new key object its value, so each
                // change row becomes one pair and the row's anQId is not kept.
                primaryKeyDataChanges.LocalPrimaryKeyChanges.Add(localOldPrimaryKeyData, localNewPrimaryKeyData);
            }

            foreach (PrimaryKeyStringStringStringIntDateTimeChanges centralPkChange in await _centralDataRepository.GetPrimaryKeyStringStringStringIntDateTimeChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                // Central changes are built exactly like local ones, only from the central row
                // type.
                var centralOldPrimaryKeyData = new PrimaryKeyData(PrimaryKeyType.String_String_String_Int_DateTime);
                foreach (var keyDef in _primaryKeyDefinition.Definition.Values)
                {
                    centralOldPrimaryKeyData.AddColumnDefinition(keyDef);
                }
                centralOldPrimaryKeyData.AddValue(centralPkChange.StringColumnName1, centralPkChange.OldStringKey1);
                centralOldPrimaryKeyData.AddValue(centralPkChange.StringColumnName2, centralPkChange.OldStringKey2);
                centralOldPrimaryKeyData.AddValue(centralPkChange.StringColumnName3, centralPkChange.OldStringKey3);
                centralOldPrimaryKeyData.AddValue(centralPkChange.IntColumnName1, centralPkChange.OldIntKey1);
                centralOldPrimaryKeyData.AddValue(centralPkChange.DateTimeColumnName1, centralPkChange.OldDateTimeKey1);

                var centralNewPrimaryKeyData = new PrimaryKeyData(PrimaryKeyType.String_String_String_Int_DateTime);
                foreach (var keyDef in _primaryKeyDefinition.Definition.Values)
                {
                    centralNewPrimaryKeyData.AddColumnDefinition(keyDef);
                }
                centralNewPrimaryKeyData.AddValue(centralPkChange.StringColumnName1, centralPkChange.NewStringKey1);
                centralNewPrimaryKeyData.AddValue(centralPkChange.StringColumnName2, centralPkChange.NewStringKey2);
                centralNewPrimaryKeyData.AddValue(centralPkChange.StringColumnName3, centralPkChange.NewStringKey3);
                centralNewPrimaryKeyData.AddValue(centralPkChange.IntColumnName1, centralPkChange.NewIntKey1);
                centralNewPrimaryKeyData.AddValue(centralPkChange.DateTimeColumnName1, centralPkChange.NewDateTimeKey1);
                // Central pairs go into their own collection, so local and central changes stay
                // separate in the result.
                primaryKeyDataChanges.CentralPrimaryKeyChanges.Add(centralOldPrimaryKeyData, centralNewPrimaryKeyData);
            }

            foreach (tPA_PrimaryKeyStringStringStringIntDateTimeDeletes localPkDeletion in await _localPkChangesRepository.GetPrimaryKeyStringStringStringIntDateTimeDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                // Deletions get the same definition and key type as changes but only one set of
                // values.
                var localDeletedPrimaryKeyData = new PrimaryKeyData(PrimaryKeyType.String_String_String_Int_DateTime);
                foreach (var keyDef in _primaryKeyDefinition.Definition.Values)
                {
                    localDeletedPrimaryKeyData.AddColumnDefinition(keyDef);
                }
                localDeletedPrimaryKeyData.AddValue(localPkDeletion.StringColumnName1, localPkDeletion.StringKey1);
                localDeletedPrimaryKeyData.AddValue(localPkDeletion.StringColumnName2, localPkDeletion.StringKey2);
                localDeletedPrimaryKeyData.AddValue(localPkDeletion.StringColumnName3, localPkDeletion.StringKey3);
                localDeletedPrimaryKeyData.AddValue(localPkDeletion.IntColumnName1, localPkDeletion.IntKey1);
                localDeletedPrimaryKeyData.AddValue(localPkDeletion.DateTimeColumnName1, localPkDeletion.DateTimeKey1);
                // Deleted keys go into a list without ids, one entry per row returned.
                primaryKeyDataChanges.LocalPrimaryKeyDeletes.Add(localDeletedPrimaryKeyData);
            }

            foreach (PrimaryKeyStringStringStringIntDateTimeDeletes centralPkDeletion in await _centralDataRepository.GetPrimaryKeyStringStringStringIntDateTimeDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                var centralDeletedPrimaryKeyData = new PrimaryKeyData(PrimaryKeyType.String_String_String_Int_DateTime);
                foreach (var keyDef in _primaryKeyDefinition.Definition.Values)
                {
                    centralDeletedPrimaryKeyData.AddColumnDefinition(keyDef);
                }
                centralDeletedPrimaryKeyData.AddValue(centralPkDeletion.StringColumnName1, centralPkDeletion.StringKey1);
                centralDeletedPrimaryKeyData.AddValue(centralPkDeletion.StringColumnName2, centralPkDeletion.StringKey2);
                centralDeletedPrimaryKeyData.AddValue(centralPkDeletion.StringColumnName3, centralPkDeletion.StringKey3);
                centralDeletedPrimaryKeyData.AddValue(centralPkDeletion.IntColumnName1, centralPkDeletion.IntKey1);
                centralDeletedPrimaryKeyData.AddValue(centralPkDeletion.DateTimeColumnName1, centralPkDeletion.DateTimeKey1);
                // Central deletes are likewise listed without their anQId.
                primaryKeyDataChanges.CentralPrimaryKeyDeletes.Add(centralDeletedPrimaryKeyData);
            }

            // If all four queries return no rows, this object is returned with nothing added to
            // it.
            return primaryKeyDataChanges;
        }
    }
}
