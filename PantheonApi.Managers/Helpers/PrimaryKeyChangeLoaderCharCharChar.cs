/*
 * Reads primary-key changes and deletes for one table within a time window from a local
 * change-tracking repository and a central remote repository, and turns each returned row, which
 * carries three string key columns, into PrimaryKeyData objects. LoadPKChanges returns them in
 * MappedPrimaryKeyChanges, keyed by each row's anQId and matched by identity-map entries.
 * LoadChanges returns RegularPrimaryKeyChanges, with old and new keys paired directly and deletes
 * kept as plain collections. Both methods use the repositories, table name, window and key
 * definition that the constructor hands to the base class. Each call queries the repositories
 * again, so calling both methods runs every query twice.
 */
using System.Linq;
using System.Threading.Tasks;

using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonSync.Common.Enumerations;

namespace PantheonApi.Managers.Helpers
{
    /// <summary>
    /// Handles tables whose primary key is read through the repositories' StringStringString
    /// queries, so every row supplies exactly three column-name and value pairs.
    /// </summary>
    public class PrimaryKeyChangeLoaderCharCharChar : PrimaryKeyChangeLoaderBase, IPrimaryKeyChangeLoader
    {
        /// <summary>
        /// Adds no state of its own; the later fields such as _tableName and _from are not declared
        /// here, so they come from the base class.
        /// </summary>
        public PrimaryKeyChangeLoaderCharCharChar(IPantheonChangeTrackingRepository localPkChangesRepository, IPantheonRemoteDataRepository centralDataRepository,
            string tableName, System.DateTimeOffset from, System.DateTimeOffset to, PrimaryKeyDefinitionData primaryKeyDefinition) : base(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition)
        {
        }

        /// <summary>
        /// Runs four awaited queries one after another: local changes, local deletes, central
        /// changes, central deletes. If a query returns no rows, its loop adds nothing, and the
        /// matching maps and collections get no entries from this call.
        /// </summary>
        public async Task<MappedPrimaryKeyChanges> LoadPKChanges()
        {
            var primaryKeyDataChanges = new MappedPrimaryKeyChanges();

            // LocalDateTime converts each DateTimeOffset bound to the host's local clock before
            // querying. For example, 12:00 at offset +00:00 becomes 14:00 on a host running at
            // UTC+2.
            var localPkChanges = await _localPkChangesRepository.GetPrimaryKeyStringStringStringChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var localPkChange in localPkChanges)
            {
                // Every local change's anQId is entered with the value -1. Nothing in this method
                // replaces that value.
                primaryKeyDataChanges.LocalToCentralChangeIdentityMap.Add(localPkChange.anQId, -1);


                // The key type is taken from the configured definition here, whereas LoadChanges
                // always uses PrimaryKeyType.Regular.
                var oldPrimaryKeyValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                // ToDictionary gives each PrimaryKeyData its own dictionary, so adding or removing
                // entries on one row's Definition does not touch the shared definition or any
                // other row.
                oldPrimaryKeyValues.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                // Column names come from the change row itself, not from the definition. Old
                // values go under those names in the order 1, 2, 3.
                oldPrimaryKeyValues.Values.Add(localPkChange.StringColumnName1, localPkChange.OldStringKey1);
                oldPrimaryKeyValues.Values.Add(localPkChange.StringColumnName2, localPkChange.OldStringKey2);
                oldPrimaryKeyValues.Values.Add(localPkChange.StringColumnName3, localPkChange.OldStringKey3);

                // The old key and the new key are stored under the same anQId in two separate
                // maps. A consumer can therefore find both halves of one change through its anQId.
                primaryKeyDataChanges.LocalOldPrimaryKeyValues.Add(localPkChange.anQId, oldPrimaryKeyValues);

                // The new key is built as a separate object from the old one, so changing one does
                // not alter the other.
                var newPrimaryKeyValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                newPrimaryKeyValues.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                newPrimaryKeyValues.Values.Add(localPkChange.StringColumnName1, localPkChange.NewStringKey1);
                newPrimaryKeyValues.Values.Add(localPkChange.StringColumnName2, localPkChange.NewStringKey2);
                newPrimaryKeyValues.Values.Add(localPkChange.StringColumnName3, localPkChange.NewStringKey3);

                primaryKeyDataChanges.LocalNewPrimaryKeyValues.Add(localPkChange.anQId, newPrimaryKeyValues);
            }

            // Deletes have only one key per row, so each row fills a single PrimaryKeyData instead
            // of an old and new pair.
            var localPkDeletes = await _localPkChangesRepository.GetPrimaryKeyStringStringStringDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var localPkDelete in localPkDeletes)
            {
                // Delete rows get their own identity map, seeded with -1 in the same way as the
                // change rows.
                primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.Add(localPkDelete.anQId, -1);

                var primaryKeyData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                primaryKeyData.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                primaryKeyData.Values.Add(localPkDelete.StringColumnName1, localPkDelete.StringKey1);
                primaryKeyData.Values.Add(localPkDelete.StringColumnName2, localPkDelete.StringKey2);
                primaryKeyData.Values.Add(localPkDelete.StringColumnName3, localPkDelete.StringKey3);

                primaryKeyDataChanges.LocalDeletedPrimaryKeyValues.Add(localPkDelete.anQId, primaryKeyData);
            }

            // The central repository is queried with the same table name and local-time window as
            // the local one, so both sides cover the same period.
            var centralPkChanges = await _centralDataRepository.GetPrimaryKeyStringStringStringChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var centralPkChange in centralPkChanges)
            {
                // Central rows are recorded in the CentralToLocal maps, mirroring the
                // LocalToCentral maps filled for local rows above.
                primaryKeyDataChanges.CentralToLocalChangeIdentityMap.Add(centralPkChange.anQId, -1);


                var oldPrimaryKeyValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                oldPrimaryKeyValues.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                oldPrimaryKeyValues.Values.Add(centralPkChange.StringColumnName1, centralPkChange.OldStringKey1);
                oldPrimaryKeyValues.Values.Add(centralPkChange.StringColumnName2, centralPkChange.OldStringKey2);
                oldPrimaryKeyValues.Values.Add(centralPkChange.StringColumnName3, centralPkChange.OldStringKey3);

                primaryKeyDataChanges.CentralOldPrimaryKeyValues.Add(centralPkChange.anQId, oldPrimaryKeyValues);

                var newPrimaryKeyValues = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                newPrimaryKeyValues.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                newPrimaryKeyValues.Values.Add(centralPkChange.StringColumnName1, centralPkChange.NewStringKey1);
                newPrimaryKeyValues.Values.Add(centralPkChange.StringColumnName2, centralPkChange.NewStringKey2);
                newPrimaryKeyValues.Values.Add(centralPkChange.StringColumnName3, centralPkChange.NewStringKey3);

                primaryKeyDataChanges.CentralNewPrimaryKeyValues.Add(centralPkChange.anQId, newPrimaryKeyValues);
            }

            // Central deletes are processed last, after all local results and central changes have
            // been added.
            var centralPkDeletes = await _centralDataRepository.GetPrimaryKeyStringStringStringDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var centralPkDelete in centralPkDeletes)
            {
                primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.Add(centralPkDelete.anQId, -1);

                var primaryKeyData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                primaryKeyData.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                primaryKeyData.Values.Add(centralPkDelete.StringColumnName1, centralPkDelete.StringKey1);
                primaryKeyData.Values.Add(centralPkDelete.StringColumnName2, centralPkDelete.StringKey2);
                primaryKeyData.Values.Add(centralPkDelete.StringColumnName3, centralPkDelete.StringKey3);

                primaryKeyDataChanges.CentralDeletedPrimaryKeyValues.Add(centralPkDelete.anQId, primaryKeyData);
            }

            // The result holds all four groups of data filled above.
            return primaryKeyDataChanges;
        }

        /// <summary>
        /// Uses the same four queries as LoadPKChanges, but in this order: local changes, central
        /// changes, local deletes, central deletes. No anQId or identity maps are kept here.
        /// </summary>
        public async Task<RegularPrimaryKeyChanges> LoadChanges()
        {
            // Changes in this result are stored as old-key and new-key pairs, and deletes as keys
            // alone.
            var primaryKeyDataChanges = new RegularPrimaryKeyChanges();

            var localPkChanges = await _localPkChangesRepository.GetPrimaryKeyStringStringStringChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var localPkChange in localPkChanges)
            {
                // The key type is fixed at Regular here, regardless of
                // _primaryKeyDefinition.PrimaryKeyType.
                var oldPrimaryKeyValues = new PrimaryKeyData(PrimaryKeyType.Regular);
                // Column definitions are added one by one, in the order the definition dictionary
                // enumerates its values, before any values are added.
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    oldPrimaryKeyValues.AddColumnDefinition(def);
                }
                // AddValue is used instead of writing to Values directly as LoadPKChanges does.
                // Values still come from the row's own column names, in the order 1, 2, 3.
                oldPrimaryKeyValues.AddValue(localPkChange.StringColumnName1, localPkChange.OldStringKey1);
                oldPrimaryKeyValues.AddValue(localPkChange.StringColumnName2, localPkChange.OldStringKey2);
                oldPrimaryKeyValues.AddValue(localPkChange.StringColumnName3, localPkChange.OldStringKey3);

                var newPrimaryKeyValues = new PrimaryKeyData(PrimaryKeyType.Regular);
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    newPrimaryKeyValues.AddColumnDefinition(def);
                }
                newPrimaryKeyValues.AddValue(localPkChange.StringColumnName1, localPkChange.NewStringKey1);
                newPrimaryKeyValues.AddValue(localPkChange.StringColumnName2, localPkChange.NewStringKey2);
                newPrimaryKeyValues.AddValue(localPkChange.StringColumnName3, localPkChange.NewStringKey3);

                // The old key object itself is used as the lookup key for its new key. This pair
                // is the only link between the two.
                primaryKeyDataChanges.LocalPrimaryKeyChanges.Add(oldPrimaryKeyValues, newPrimaryKeyValues);
            }

            // Central changes are gathered before any deletes, unlike in LoadPKChanges.
            var centralPkChanges = await _centralDataRepository.GetPrimaryKeyStringStringStringChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var centralPkChange in centralPkChanges)
            {
                var oldPrimaryKeyValues = new PrimaryKeyData(PrimaryKeyType.Regular);
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    oldPrimaryKeyValues.AddColumnDefinition(def);
                }
                oldPrimaryKeyValues.AddValue(centralPkChange.StringColumnName1, centralPkChange.OldStringKey1);
                oldPrimaryKeyValues.AddValue(centralPkChange.StringColumnName2, centralPkChange.OldStringKey2);
                oldPrimaryKeyValues.AddValue(centralPkChange.StringColumnName3, centralPkChange.OldStringKey3);

                var newPrimaryKeyValues = new PrimaryKeyData(PrimaryKeyType.Regular);
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    newPrimaryKeyValues.AddColumnDefinition(def);
                }
                newPrimaryKeyValues.AddValue(centralPkChange.StringColumnName1, centralPkChange.NewStringKey1);
                newPrimaryKeyValues.AddValue(centralPkChange.StringColumnName2, centralPkChange.NewStringKey2);
                newPrimaryKeyValues.AddValue(centralPkChange.StringColumnName3, centralPkChange.NewStringKey3);

                primaryKeyDataChanges.CentralPrimaryKeyChanges.Add(oldPrimaryKeyValues, newPrimaryKeyValues);
            }

            // Local deletes are read after both sets of changes have been collected.
            var localPkDeletes = await _localPkChangesRepository.GetPrimaryKeyStringStringStringDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var localPkDelete in localPkDeletes)
            {
                var primaryKeyData = new PrimaryKeyData(PrimaryKeyType.Regular);
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    primaryKeyData.AddColumnDefinition(def);
                }
                primaryKeyData.AddValue(localPkDelete.StringColumnName1, localPkDelete.StringKey1);
                primaryKeyData.AddValue(localPkDelete.StringColumnName2, localPkDelete.StringKey2);
                primaryKeyData.AddValue(localPkDelete.StringColumnName3, localPkDelete.StringKey3);

                // Deletes are only added to a collection, so the result keeps no identifier for a
                // deleted row beyond its key values.
                primaryKeyDataChanges.LocalPrimaryKeyDeletes.Add(primaryKeyData);
            }

            // The central delete query uses the same table and window as the other three queries.
            var centralPkDeletes = await _centralDataRepository.GetPrimaryKeyStringStringStringDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (var centralPkDelete in centralPkDeletes)
            {
                var primaryKeyData = new PrimaryKeyData(PrimaryKeyType.Regular);
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    primaryKeyData.AddColumnDefinition(def);
                }
                primaryKeyData.AddValue(centralPkDelete.StringColumnName1, centralPkDelete.StringKey1);
                primaryKeyData.AddValue(centralPkDelete.StringColumnName2, centralPkDelete.StringKey2);
                primaryKeyData.AddValue(centralPkDelete.StringColumnName3, centralPkDelete.StringKey3);

                primaryKeyDataChanges.CentralPrimaryKeyDeletes.Add(primaryKeyData);
            }

            // The result holds two pair collections for changes and two collections for deletes,
            // one of each for the local side and one for the central side.
            return primaryKeyDataChanges;
        }
    }
}
