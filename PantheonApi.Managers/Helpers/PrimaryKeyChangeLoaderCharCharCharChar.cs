/*
 * Reads primary-key changes and deletes for one table and one time window from a local
 * change-tracking repository and from a central data repository, and turns each row's four key
 * columns into PrimaryKeyData objects. LoadPKChanges files each key under the row's anQId and adds
 * an identity-map entry for it. LoadChanges drops the ids and pairs each old key with its new key.
 * Both methods issue four queries, awaited one after another. They read the same table, window and
 * key definition, which the constructor hands to PrimaryKeyChangeLoaderBase. Neither method
 * changes that shared state, so either can be called any number of times in any order.
 */
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Helpers
{
    /// <summary>
    /// Supplies LoadPKChanges and LoadChanges on top of the repositories, table name, window and
    /// key definition held by PrimaryKeyChangeLoaderBase.
    /// </summary>
    public class PrimaryKeyChangeLoaderCharCharCharChar : PrimaryKeyChangeLoaderBase, IPrimaryKeyChangeLoader
    {
        /// <summary>
        /// Passes every argument unchanged to the base constructor; the fields the methods read
        /// (_tableName, _from, _to, _primaryKeyDefinition and the two repositories) come from
        /// there.
        /// </summary>
        public PrimaryKeyChangeLoaderCharCharCharChar(IPantheonChangeTrackingRepository localPkChangesRepository, IPantheonRemoteDataRepository centralDataRepository, string tableName, DateTimeOffset from, DateTimeOffset to, PrimaryKeyDefinitionData primaryKeyDefinition) :
            base(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition)
        {
        }
        /// <summary>
        /// Builds a MappedPrimaryKeyChanges in four passes: local changes, local deletes, central
        /// changes, central deletes. For example, a local change row with anQId 7, old keys A, B,
        /// C, D and new keys A, B, C, E gives LocalToCentralChangeIdentityMap[7] = -1,
        /// LocalOldPrimaryKeyValues[7] holding D and LocalNewPrimaryKeyValues[7] holding E.
        /// </summary>
        public async Task<MappedPrimaryKeyChanges> LoadPKChanges()
        {
            MappedPrimaryKeyChanges primaryKeyDataChanges = new MappedPrimaryKeyChanges();
            // LocalDateTime turns each DateTimeOffset into a DateTime in the machine's local zone
            // and drops the offset. All four queries in this method receive the same pair of
            // values.
            foreach (var localPkChange in await _localPkChangesRepository.GetPrimaryKeyStringStringStringStringChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                // The row's anQId keys this identity-map entry and both key maps below, so the
                // three maps are filled with the same set of ids.
                primaryKeyDataChanges.LocalToCentralChangeIdentityMap.Add(localPkChange.anQId, -1);
                // The key type comes from the stored definition here, whereas LoadChanges always
                // passes String_String_String_String.
                PrimaryKeyData localDeletedPrimaryKey = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                // ToDictionary builds a new dictionary with the same entries for every key object.
                // Changing one key's Definition therefore leaves _primaryKeyDefinition and the
                // other keys alone.
                localDeletedPrimaryKey.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                // Column names are read from each row rather than from the definition, so each
                // value is filed under whatever name the repository returned with it.
                localDeletedPrimaryKey.Values.Add(localPkChange.StringColumnName1, localPkChange.OldStringKey1);
                localDeletedPrimaryKey.Values.Add(localPkChange.StringColumnName2, localPkChange.OldStringKey2);
                localDeletedPrimaryKey.Values.Add(localPkChange.StringColumnName3, localPkChange.OldStringKey3);
                localDeletedPrimaryKey.Values.Add(localPkChange.StringColumnName4, localPkChange.OldStringKey4);
                primaryKeyDataChanges.LocalOldPrimaryKeyValues.Add(localPkChange.anQId, localDeletedPrimaryKey);

                // A second object is built for the new values, so the old and new keys of the same
                // anQId are distinct instances.
                PrimaryKeyData localNewPrimaryKey = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                localNewPrimaryKey.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                localNewPrimaryKey.Values.Add(localPkChange.StringColumnName1, localPkChange.NewStringKey1);
                localNewPrimaryKey.Values.Add(localPkChange.StringColumnName2, localPkChange.NewStringKey2);
                localNewPrimaryKey.Values.Add(localPkChange.StringColumnName3, localPkChange.NewStringKey3);
                localNewPrimaryKey.Values.Add(localPkChange.StringColumnName4, localPkChange.NewStringKey4);
                primaryKeyDataChanges.LocalNewPrimaryKeyValues.Add(localPkChange.anQId, localNewPrimaryKey);
            }
            // A delete row carries one set of key values, so it yields a single key in
            // LocalDeletedPrimaryKeyValues and no new key.
            foreach (var localPkDelete in await _localPkChangesRepository.GetPrimaryKeyStringStringStringStringDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.Add(localPkDelete.anQId, -1);
                PrimaryKeyData localDeletedPrimaryKey = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                localDeletedPrimaryKey.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                localDeletedPrimaryKey.Values.Add(localPkDelete.StringColumnName1, localPkDelete.StringKey1);
                localDeletedPrimaryKey.Values.Add(localPkDelete.StringColumnName2, localPkDelete.StringKey2);
                localDeletedPrimaryKey.Values.Add(localPkDelete.StringColumnName3, localPkDelete.StringKey3);
                localDeletedPrimaryKey.Values.Add(localPkDelete.StringColumnName4, localPkDelete.StringKey4);
                primaryKeyDataChanges.LocalDeletedPrimaryKeyValues.Add(localPkDelete.anQId, localDeletedPrimaryKey);
            }

            // The central repository is queried with the same table name and the same local-time
            // window as the local one.
            foreach (var centralPkChange in await _centralDataRepository.GetPrimaryKeyStringStringStringStringChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                primaryKeyDataChanges.CentralToLocalChangeIdentityMap.Add(centralPkChange.anQId, -1);
                PrimaryKeyData centralDeletedPrimaryKey = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                centralDeletedPrimaryKey.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                centralDeletedPrimaryKey.Values.Add(centralPkChange.StringColumnName1, centralPkChange.OldStringKey1);
                centralDeletedPrimaryKey.Values.Add(centralPkChange.StringColumnName2, centralPkChange.OldStringKey2);
                centralDeletedPrimaryKey.Values.Add(centralPkChange.StringColumnName3, centralPkChange.OldStringKey3);
                centralDeletedPrimaryKey.Values.Add(centralPkChange.StringColumnName4, centralPkChange.OldStringKey4);
                primaryKeyDataChanges.CentralOldPrimaryKeyValues.Add(centralPkChange.anQId, centralDeletedPrimaryKey);

                PrimaryKeyData centralNewPrimaryKey = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                centralNewPrimaryKey.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                centralNewPrimaryKey.Values.Add(centralPkChange.StringColumnName1, centralPkChange.NewStringKey1);
                centralNewPrimaryKey.Values.Add(centralPkChange.StringColumnName2, centralPkChange.NewStringKey2);
                centralNewPrimaryKey.Values.Add(centralPkChange.StringColumnName3, centralPkChange.NewStringKey3);
                centralNewPrimaryKey.Values.Add(centralPkChange.StringColumnName4, centralPkChange.NewStringKey4);
                primaryKeyDataChanges.CentralNewPrimaryKeyValues.Add(centralPkChange.anQId, centralNewPrimaryKey);
            }
            foreach (var centralPkDelete in await _centralDataRepository.GetPrimaryKeyStringStringStringStringDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                // Central deletes use their own identity map, so an anQId that also appears among
                // central changes is entered separately in each map.
                primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.Add(centralPkDelete.anQId, -1);
                PrimaryKeyData centralDeletedPrimaryKey = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                centralDeletedPrimaryKey.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                centralDeletedPrimaryKey.Values.Add(centralPkDelete.StringColumnName1, centralPkDelete.StringKey1);
                centralDeletedPrimaryKey.Values.Add(centralPkDelete.StringColumnName2, centralPkDelete.StringKey2);
                centralDeletedPrimaryKey.Values.Add(centralPkDelete.StringColumnName3, centralPkDelete.StringKey3);
                centralDeletedPrimaryKey.Values.Add(centralPkDelete.StringColumnName4, centralPkDelete.StringKey4);
                primaryKeyDataChanges.CentralDeletedPrimaryKeyValues.Add(centralPkDelete.anQId, centralDeletedPrimaryKey);
            }

            // If all four queries return no rows, the result is a freshly constructed
            // MappedPrimaryKeyChanges with nothing added.
            return primaryKeyDataChanges;
        }
        /// <summary>
        /// Builds a RegularPrimaryKeyChanges without ids or identity maps. Changes are stored as
        /// old-key to new-key pairs and deletes as single keys. The queries run in this order:
        /// local changes, central changes, local deletes, central deletes.
        /// </summary>
        public async Task<RegularPrimaryKeyChanges> LoadChanges()
        {
            RegularPrimaryKeyChanges primaryKeyDataChanges = new RegularPrimaryKeyChanges();
            foreach (var localPkChange in await _localPkChangesRepository.GetPrimaryKeyStringStringStringStringChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                // Unlike LoadPKChanges, the key type here is fixed to String_String_String_String
                // whatever the definition says.
                PrimaryKeyData localDeletedPrimaryKey = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.String_String_String_String);
                // Column definitions are added one at a time from Definition.Values, in the
                // dictionary's enumeration order, instead of being assigned as a copied
                // dictionary.
                foreach (var keyDefinition in _primaryKeyDefinition.Definition.Values)
                {
                    localDeletedPrimaryKey.AddColumnDefinition(keyDefinition);
                }
                // Values go through AddValue rather than being written straight into Values as
                // LoadPKChanges does.
                localDeletedPrimaryKey.AddValue(localPkChange.StringColumnName1, localPkChange.OldStringKey1);
                localDeletedPrimaryKey.AddValue(localPkChange.StringColumnName2, localPkChange.OldStringKey2);
                localDeletedPrimaryKey.AddValue(localPkChange.StringColumnName3, localPkChange.OldStringKey3);
                localDeletedPrimaryKey.AddValue(localPkChange.StringColumnName4, localPkChange.OldStringKey4);
                PrimaryKeyData localNewPrimaryKey = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.String_String_String_String);
                foreach (var keyDefinition in _primaryKeyDefinition.Definition.Values)
                {
                    localNewPrimaryKey.AddColumnDefinition(keyDefinition);
                }
                localNewPrimaryKey.AddValue(localPkChange.StringColumnName1, localPkChange.NewStringKey1);
                localNewPrimaryKey.AddValue(localPkChange.StringColumnName2, localPkChange.NewStringKey2);
                localNewPrimaryKey.AddValue(localPkChange.StringColumnName3, localPkChange.NewStringKey3);
                localNewPrimaryKey.AddValue(localPkChange.StringColumnName4, localPkChange.NewStringKey4);

                // The old key is passed first and the new key second, so each entry of
                // LocalPrimaryKeyChanges pairs a key with its replacement.
                primaryKeyDataChanges.LocalPrimaryKeyChanges.Add(localDeletedPrimaryKey, localNewPrimaryKey);
            }
            // Central changes are read here, between local changes and local deletes. Each await
            // completes before the next query starts.
            foreach (var centralPkChange in await _centralDataRepository.GetPrimaryKeyStringStringStringStringChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                PrimaryKeyData centralDeletedPrimaryKey = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.String_String_String_String);
                foreach (var keyDefinition in _primaryKeyDefinition.Definition.Values)
                {
                    centralDeletedPrimaryKey.AddColumnDefinition(keyDefinition);
                }
                // Old central key values are taken from the same four row columns as the new ones
                // below.
                centralDeletedPrimaryKey.AddValue(centralPkChange.StringColumnName1, centralPkChange.OldStringKey1);
                centralDeletedPrimaryKey.AddValue(centralPkChange.StringColumnName2, centralPkChange.OldStringKey2);
                centralDeletedPrimaryKey.AddValue(centralPkChange.StringColumnName4, centralPkChange.OldStringKey4);
                centralDeletedPrimaryKey.AddValue(centralPkChange.StringColumnName3, centralPkChange.OldStringKey3);
                PrimaryKeyData centralNewPrimaryKey = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.String_String_String_String);
                foreach (var keyDefinition in _primaryKeyDefinition.Definition.Values)
                {
                    centralNewPrimaryKey.AddColumnDefinition(keyDefinition);
                }
                centralNewPrimaryKey.AddValue(centralPkChange.StringColumnName1, centralPkChange.NewStringKey1);
                centralNewPrimaryKey.AddValue(centralPkChange.StringColumnName2, centralPkChange.NewStringKey2);
                centralNewPrimaryKey.AddValue(centralPkChange.StringColumnName3, centralPkChange.NewStringKey3);
                centralNewPrimaryKey.AddValue(centralPkChange.StringColumnName4, centralPkChange.NewStringKey4);

                // Central change pairs go to a collection separate from the local pairs, so the
                // two sides are never mixed.
                primaryKeyDataChanges.CentralPrimaryKeyChanges.Add(centralDeletedPrimaryKey, centralNewPrimaryKey);
            }
            // Each local delete becomes one key built from the row's single set of key values,
            // with no partner key.
            foreach (var localPkDelete in await _localPkChangesRepository.GetPrimaryKeyStringStringStringStringDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                PrimaryKeyData localDeletedPrimaryKey = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.String_String_String_String);
                foreach (var keyDefinition in _primaryKeyDefinition.Definition.Values)
                {
                    localDeletedPrimaryKey.AddColumnDefinition(keyDefinition);
                }
                localDeletedPrimaryKey.AddValue(localPkDelete.StringColumnName1, localPkDelete.StringKey1);
                localDeletedPrimaryKey.AddValue(localPkDelete.StringColumnName2, localPkDelete.StringKey2);
                localDeletedPrimaryKey.AddValue(localPkDelete.StringColumnName3, localPkDelete.StringKey3);
                localDeletedPrimaryKey.AddValue(localPkDelete.StringColumnName4, localPkDelete.StringKey4);
                primaryKeyDataChanges.LocalPrimaryKeyDeletes.Add(localDeletedPrimaryKey);
            }
            // Central deletes are collected last, separately from local deletes.
            foreach (var centralPkDelete in await _centralDataRepository.GetPrimaryKeyStringStringStringStringDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                PrimaryKeyData centralDeletedPrimaryKey = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.String_String_String_String);
                foreach (var keyDefinition in _primaryKeyDefinition.Definition.Values)
                {
                    centralDeletedPrimaryKey.AddColumnDefinition(keyDefinition);
                }
                centralDeletedPrimaryKey.AddValue(centralPkDelete.StringColumnName1, centralPkDelete.StringKey1);
                centralDeletedPrimaryKey.AddValue(centralPkDelete.StringColumnName2, centralPkDelete.StringKey2);
                centralDeletedPrimaryKey.AddValue(centralPkDelete.StringColumnName3, centralPkDelete.StringKey3);
                centralDeletedPrimaryKey.AddValue(centralPkDelete.StringColumnName4, centralPkDelete.StringKey4);
                primaryKeyDataChanges.CentralPrimaryKeyDeletes.Add(centralDeletedPrimaryKey);
            }

            // Returns the four collections filled above. When a query yields no rows, its
            // collection stays as RegularPrimaryKeyChanges created it.
            return primaryKeyDataChanges;
        }
    }
}
