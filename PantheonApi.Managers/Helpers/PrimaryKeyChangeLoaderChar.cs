/*
 * Gathers the primary-key renames and deletions recorded for one table with a single text key
 * column, within a time window, from a local change-tracking repository and a central remote
 * repository. LoadPKChanges returns them in dictionaries keyed by each record's anQId, with
 * identity maps seeded for later matching. LoadChanges returns the same repository data as plain
 * old-to-new pairs and delete lists with no identifiers. Both read the table name, window and key
 * definition held by the base class, and each call queries the repositories again.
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
    /// Fits tables whose key definition is a single text column, since every key value is stored
    /// under the first definition entry's column name.
    /// </summary>
    public class PrimaryKeyChangeLoaderChar : PrimaryKeyChangeLoaderBase, IPrimaryKeyChangeLoader
    {
        /// <summary>
        /// All state is held by the base class; this type adds only the two loading methods.
        /// </summary>
        public PrimaryKeyChangeLoaderChar(IPantheonChangeTrackingRepository localPkChangesRepository, IPantheonRemoteDataRepository centralDataRepository, string tableName, DateTimeOffset from, DateTimeOffset to, PrimaryKeyDefinitionData primaryKeyDefinition) : base(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition)
        {
        }

        /// <summary>
        /// Fills eight collections in order: local renames, local deletes, central renames, central
        /// deletes. Each record is keyed by its anQId in an identity map, with -1 as the entry
        /// value, and in the matching old, new or deleted value dictionary.
        /// </summary>
        public async Task<MappedPrimaryKeyChanges> LoadPKChanges()
        {
            var primaryKeyDataChanges = new MappedPrimaryKeyChanges();

            // The window bounds are converted with DateTimeOffset.LocalDateTime, so they follow
            // this machine's time zone. For example, 10:00+00:00 becomes 12:00 on a UTC+2 server.
            foreach (var localPkChange in await this._localPkChangesRepository.GetPrimaryKeyStringChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                primaryKeyDataChanges.LocalToCentralChangeIdentityMap.Add(localPkChange.anQId, -1);

                // Each key object gets its own dictionary built by ToDictionary, so adding entries
                // to one key's Definition does not change the shared _primaryKeyDefinition. The
                // definition objects inside that dictionary are the same references, though.
                var oldKeyValuePkDef = new PrimaryKeyData(this._primaryKeyDefinition.PrimaryKeyType);
                oldKeyValuePkDef.Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                // Only the first definition column receives a value, because a string change row
                // carries a single OldKey and NewKey.
                oldKeyValuePkDef.Values.Add(_primaryKeyDefinition.Definition.First().Value.ColumnName, localPkChange.OldKey);
                primaryKeyDataChanges.LocalOldPrimaryKeyValues.Add(localPkChange.anQId, oldKeyValuePkDef);

                var newKeyValuePkDef = new PrimaryKeyData(this._primaryKeyDefinition.PrimaryKeyType);
                newKeyValuePkDef.Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                newKeyValuePkDef.Values.Add(_primaryKeyDefinition.Definition.First().Value.ColumnName, localPkChange.NewKey);
                primaryKeyDataChanges.LocalNewPrimaryKeyValues.Add(localPkChange.anQId, newKeyValuePkDef);
            }

            // Deletes fill only the identity map and one value dictionary, since a deleted key has
            // no new value.
            foreach (var localPkDelete in await this._localPkChangesRepository.GetPrimaryKeyStringDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.Add(localPkDelete.anQId, -1);

                var deletedKeyValuePkDef = new PrimaryKeyData(this._primaryKeyDefinition.PrimaryKeyType);
                deletedKeyValuePkDef.Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                deletedKeyValuePkDef.Values.Add(_primaryKeyDefinition.Definition.First().Value.ColumnName, localPkDelete.PrimaryKey);
                primaryKeyDataChanges.LocalDeletedPrimaryKeyValues.Add(localPkDelete.anQId, deletedKeyValuePkDef);
            }

            foreach (var centralPkChange in await this._centralDataRepository.GetPrimaryKeyStringChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                primaryKeyDataChanges.CentralToLocalChangeIdentityMap.Add(centralPkChange.anQId, -1);

                var oldKeyValuePkDef = new PrimaryKeyData(this._primaryKeyDefinition.PrimaryKeyType);
                oldKeyValuePkDef.Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                oldKeyValuePkDef.Values.Add(_primaryKeyDefinition.Definition.First().Value.ColumnName, centralPkChange.OldKey);
                primaryKeyDataChanges.CentralOldPrimaryKeyValues.Add(centralPkChange.anQId, oldKeyValuePkDef);

                var newKeyValuePkDef = new PrimaryKeyData(this._primaryKeyDefinition.PrimaryKeyType);
                newKeyValuePkDef.Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                newKeyValuePkDef.Values.Add(_primaryKeyDefinition.Definition.First().Value.ColumnName, centralPkChange.NewKey);
                primaryKeyDataChanges.CentralNewPrimaryKeyValues.Add(centralPkChange.anQId, newKeyValuePkDef);
            }

            // Of the four loops, only the central deletes are checked against anQIds already
            // stored. A repeated anQId keeps its first entry, and any later row with the same id
            // is dropped.
            foreach (var centralPkDelete in await this._centralDataRepository.GetPrimaryKeyStringDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                if (!primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.ContainsKey(centralPkDelete.anQId))
                {
                    primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.Add(centralPkDelete.anQId, -1);
                }

                // The key object is built before the duplicate check. When the anQId already
                // exists, this object is simply discarded.
                var deletedKeyValuePkDef = new PrimaryKeyData(this._primaryKeyDefinition.PrimaryKeyType);
                deletedKeyValuePkDef.Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                deletedKeyValuePkDef.Values.Add(_primaryKeyDefinition.Definition.First().Value.ColumnName, centralPkDelete.PrimaryKey);
                if (!primaryKeyDataChanges.CentralDeletedPrimaryKeyValues.ContainsKey(centralPkDelete.anQId))
                {
                    primaryKeyDataChanges.CentralDeletedPrimaryKeyValues.Add(centralPkDelete.anQId, deletedKeyValuePkDef);
                }
            }

            return primaryKeyDataChanges;
        }

        /// <summary>
        /// Reads the same four queries as LoadPKChanges, in the order local renames, central
        /// renames, local deletes, central deletes. It pairs old and new keys directly, and anQIds
        /// are not kept.
        /// </summary>
        public async Task<RegularPrimaryKeyChanges> LoadChanges()
        {
            var primaryKeyDataChanges = new RegularPrimaryKeyChanges();

            // Only the first key column definition is taken. Every key built below uses it and is
            // tagged PrimaryKeyType.Char, whatever type the stored definition reports.
            var charColumnDefinition = this._primaryKeyDefinition.Definition.First().Value;
            foreach (var localPkChange in await this._localPkChangesRepository.GetPrimaryKeyStringChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                // AddColumnDefinition and AddValue fill a new PrimaryKeyData one column at a time.
                // LoadPKChanges instead assigns Definition and writes to Values directly.
                var oldPkData = new PrimaryKeyData(PrimaryKeyType.Char);
                oldPkData.AddColumnDefinition(charColumnDefinition);
                oldPkData.AddValue(charColumnDefinition.ColumnName, localPkChange.OldKey);

                var newPkData = new PrimaryKeyData(PrimaryKeyType.Char);
                newPkData.AddColumnDefinition(charColumnDefinition);
                newPkData.AddValue(charColumnDefinition.ColumnName, localPkChange.NewKey);
                // The old key is the entry key and the new key its paired value.
                primaryKeyDataChanges.LocalPrimaryKeyChanges.Add(oldPkData, newPkData);
            }

            foreach (var centralPkChange in await this._centralDataRepository.GetPrimaryKeyStringChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                var oldPkData = new PrimaryKeyData(PrimaryKeyType.Char);
                oldPkData.AddColumnDefinition(charColumnDefinition);
                oldPkData.AddValue(charColumnDefinition.ColumnName, centralPkChange.OldKey);

                var newPkData = new PrimaryKeyData(PrimaryKeyType.Char);
                newPkData.AddColumnDefinition(charColumnDefinition);
                newPkData.AddValue(charColumnDefinition.ColumnName, centralPkChange.NewKey);
                primaryKeyDataChanges.CentralPrimaryKeyChanges.Add(oldPkData, newPkData);
            }

            // Deleted keys go into lists that hold no identifier, just the key value.
            foreach (var localPkDelete in await this._localPkChangesRepository.GetPrimaryKeyStringDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                var pkData = new PrimaryKeyData(PrimaryKeyType.Char);
                pkData.AddColumnDefinition(charColumnDefinition);
                pkData.AddValue(charColumnDefinition.ColumnName, localPkDelete.PrimaryKey);
                primaryKeyDataChanges.LocalPrimaryKeyDeletes.Add(pkData);
            }

            foreach (var centralPkDelete in await this._centralDataRepository.GetPrimaryKeyStringDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime))
            {
                var pkData = new PrimaryKeyData(PrimaryKeyType.Char);
                pkData.AddColumnDefinition(charColumnDefinition);
                pkData.AddValue(charColumnDefinition.ColumnName, centralPkDelete.PrimaryKey);
                primaryKeyDataChanges.CentralPrimaryKeyDeletes.Add(pkData);
            }

            // If the repositories return nothing, the collections are still created, just empty.
            return primaryKeyDataChanges;
        }
    }
}
