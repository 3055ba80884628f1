/*
 * Gathers one table's primary-key renames and deletions within a time window from two sources, the
 * local change-tracking repository and the central remote repository, for keys made of a single
 * integer column. LoadPKChanges and LoadChanges run the same four queries and differ only in how
 * they shape the results. LoadPKChanges indexes everything by each record's anQId in
 * MappedPrimaryKeyChanges, while LoadChanges pairs old and new key data in
 * RegularPrimaryKeyChanges. Both read the table name, window and key definition held by the base
 * class and use only the first column of that definition.
 */
using PantheonApi.Contracts;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Helpers
{
    public class PrimaryKeyChangeLoaderInt : PrimaryKeyChangeLoaderBase, IPrimaryKeyChangeLoader
    {
        /// <summary>
        /// Holds no state of its own; every argument is passed to the base class, and the loaders
        /// read it back from there.
        /// </summary>
        public PrimaryKeyChangeLoaderInt(IPantheonChangeTrackingRepository localPkChangesRepository, IPantheonRemoteDataRepository centralDataRepository, string tableName, DateTimeOffset from, DateTimeOffset to, PrimaryKeyDefinitionData primaryKeyDefinition)
            : base(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition)
        {
        }

        /// <summary>
        /// Each call queries the repositories again, so two calls give independent result objects.
        /// </summary>
        public async Task<MappedPrimaryKeyChanges> LoadPKChanges()
        {
            MappedPrimaryKeyChanges primaryKeyDataChanges = new MappedPrimaryKeyChanges();

            // Both bounds of the window are converted with LocalDateTime, so the repositories
            // receive times in the machine's local time zone, not the offset originally supplied.
            foreach (tPA_PrimaryKeyIntChanges_Db localPkChange in await _localPkChangesRepository.GetPrimaryKeyIntChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                // Every identity map entry starts at -1, and this method never sets any other
                // value.
                primaryKeyDataChanges.LocalToCentralChangeIdentityMap.Add(localPkChange.anQId, -1);                
                // ToDictionary builds a new definition dictionary for each key object, so the old
                // and new key objects never share one dictionary instance. Values has a single
                // entry under the first column's name; for example, OldKey 5 and NewKey 9 on
                // column Id give {Id: 5} here and {Id: 9} below.
                primaryKeyDataChanges.LocalOldPrimaryKeyValues.Add(localPkChange.anQId,
                    new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType) { Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value), Values = { { _primaryKeyDefinition.Definition.First().Value.ColumnName, localPkChange.OldKey } } });
                // Uses the same anQId as the old-key entry, so the old and new values of one
                // change can be looked up by that single id.
                primaryKeyDataChanges.LocalNewPrimaryKeyValues.Add(localPkChange.anQId, 
                    new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType) { Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value), Values = { { _primaryKeyDefinition.Definition.First().Value.ColumnName, localPkChange.NewKey } } });
            }

            // A delete record carries only the removed key, so it fills one value map beside its
            // identity map.
            foreach (tPA_PrimaryKeyIntDeletes_Db localPkChange in await _localPkChangesRepository.GetPrimaryKeyIntDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.Add(localPkChange.anQId, -1);
                primaryKeyDataChanges.LocalDeletedPrimaryKeyValues.Add(localPkChange.anQId,
                    new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType) { Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value), Values = { { _primaryKeyDefinition.Definition.First().Value.ColumnName, localPkChange.PrimaryKey } } });               
            }

            // These rows come from the central repository, so they fill the Central maps, with the
            // same -1 seeding.
            foreach (PrimaryKeyIntChanges localPkChange in await _centralDataRepository.GetPrimaryKeyIntChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                primaryKeyDataChanges.CentralToLocalChangeIdentityMap.Add(localPkChange.anQId, -1);
                primaryKeyDataChanges.CentralOldPrimaryKeyValues.Add(localPkChange.anQId,
                    new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType) { Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value), Values = { { _primaryKeyDefinition.Definition.First().Value.ColumnName, localPkChange.OldKey } } });
                primaryKeyDataChanges.CentralNewPrimaryKeyValues.Add(localPkChange.anQId,
                    new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType) { Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value), Values = { { _primaryKeyDefinition.Definition.First().Value.ColumnName, localPkChange.NewKey } } });
            }

            foreach (PrimaryKeyIntDeletes centralToLocalDelete in await _centralDataRepository.GetPrimaryKeyIntDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.Add(centralToLocalDelete.anQId, -1);
                primaryKeyDataChanges.CentralDeletedPrimaryKeyValues.Add(centralToLocalDelete.anQId,
                    new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType) { Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value), Values = { { _primaryKeyDefinition.Definition.First().Value.ColumnName, centralToLocalDelete.PrimaryKey } } });
            }

            // If every query returns nothing, the result is an object with all of its collections
            // left as the constructor created them.
            return primaryKeyDataChanges;
        }

        /// <summary>
        /// Unlike LoadPKChanges, this always creates keys of PrimaryKeyType.Int and attaches the
        /// shared column definition with AddColumnDefinition instead of copying the whole
        /// definition dictionary.
        /// </summary>
        public async Task<RegularPrimaryKeyChanges> LoadChanges()
        {
            RegularPrimaryKeyChanges primaryKeyDataChanges = new RegularPrimaryKeyChanges();

            // First throws InvalidOperationException if the definition has no columns; any further
            // columns are ignored.
            PrimaryKeyColumnDefinition intColumnDefinition = _primaryKeyDefinition.Definition.First().Value;

            foreach (tPA_PrimaryKeyIntChanges_Db localPkChange in await _localPkChangesRepository.GetPrimaryKeyIntChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                // Each change becomes two key objects with the same column definition, differing
                // only in the stored value.
                var oldKeyData = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.Int);
                oldKeyData.AddColumnDefinition(intColumnDefinition);
                oldKeyData.AddValue(intColumnDefinition.ColumnName, localPkChange.OldKey);
                var newKeyData = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.Int);
                newKeyData.AddColumnDefinition(intColumnDefinition);
                newKeyData.AddValue(intColumnDefinition.ColumnName, localPkChange.NewKey);

                // The old key is the entry's key and the new key is its value, so a lookup by the
                // old key returns what it was renamed to.
                primaryKeyDataChanges.LocalPrimaryKeyChanges.Add(oldKeyData, newKeyData);
            }

            foreach (PrimaryKeyIntChanges centralPkChange in await _centralDataRepository.GetPrimaryKeyIntChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                var oldKeyData = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.Int);
                oldKeyData.AddColumnDefinition(intColumnDefinition);
                oldKeyData.AddValue(intColumnDefinition.ColumnName, centralPkChange.OldKey);
                var newKeyData = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.Int);
                newKeyData.AddColumnDefinition(intColumnDefinition);
                newKeyData.AddValue(intColumnDefinition.ColumnName, centralPkChange.NewKey);

                // Central renames are kept separate from local ones, in CentralPrimaryKeyChanges.
                primaryKeyDataChanges.CentralPrimaryKeyChanges.Add(oldKeyData, newKeyData);
            }

            // Deletions need no pairing, so each becomes one key object added to a flat
            // collection.
            foreach (tPA_PrimaryKeyIntDeletes_Db localPkDelete in await _localPkChangesRepository.GetPrimaryKeyIntDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                var pkData = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.Int);
                pkData.AddColumnDefinition(intColumnDefinition);
                pkData.AddValue(intColumnDefinition.ColumnName, localPkDelete.PrimaryKey);
                primaryKeyDataChanges.LocalPrimaryKeyDeletes.Add(pkData);
            }

            foreach (PrimaryKeyIntDeletes centralPkDelete in await _centralDataRepository.GetPrimaryKeyIntDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                var pkData = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.Int);
                pkData.AddColumnDefinition(intColumnDefinition);
                pkData.AddValue(intColumnDefinition.ColumnName, centralPkDelete.PrimaryKey);
                // Central deletes go to their own collection, so local and central deletions are
                // never mixed.
                primaryKeyDataChanges.CentralPrimaryKeyDeletes.Add(pkData);
            }

            return primaryKeyDataChanges;
        }
    }
}
