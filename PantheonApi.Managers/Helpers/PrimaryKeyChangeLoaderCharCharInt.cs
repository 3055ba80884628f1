/*
 * Reads primary-key changes and deletes for one table within one time window from a local
 * change-tracking repository and from a central data repository. Each row becomes PrimaryKeyData
 * objects whose values are keyed by the column names the row carries for its two string parts and
 * one int part. LoadPKChanges files these under each row's anQId and fills identity maps whose
 * entries all start at -1, while LoadChanges keeps them as old/new pairs and bare delete keys.
 * Both methods read only state set once by the constructor, and each call queries the repositories
 * again.
 */
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Helpers
{
    /// <summary>
    /// Handles keys made of two string parts and one int part, read from the rows' StringKey and
    /// IntKey fields; all state lives in the base class.
    /// </summary>
    public class PrimaryKeyChangeLoaderCharCharInt : PrimaryKeyChangeLoaderBase, IPrimaryKeyChangeLoader
    {
        /// <summary>
        /// Adds no state of its own: everything goes to the base constructor, and the methods read
        /// it back through _tableName, _from, _to, _primaryKeyDefinition and the two repository
        /// fields.
        /// </summary>
        public PrimaryKeyChangeLoaderCharCharInt(
            IPantheonChangeTrackingRepository localPkChangesRepository,
            IPantheonRemoteDataRepository centralDataRepository,
            string tableName, DateTimeOffset from, DateTimeOffset to, PrimaryKeyDefinitionData primaryKeyDefinition) : base(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition)
        { }

        /// <summary>
        /// Getting changes in mapped format
        /// 
        /// GetPrimaryKeyStringStringIntChangesAsync - substitute anqId with PrimaryKeyData (StringColumnName1, StringColumnName2, IntColumnName1)
        /// Map PrimaryKeyData
        /// </summary>
        /// <returns>Changes in mapped format</returns>
        public async Task<MappedPrimaryKeyChanges> LoadPKChanges()
        {
            // Every step below adds to this one object, so local and central results for the same
            // window come back together.
            var primaryKeyDataChanges = new MappedPrimaryKeyChanges();


            #region local
            // [...] local PK changes
            var localPkChanges = await _localPkChangesRepository.GetPrimaryKeyStringStringIntChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            // The window bounds go to the query as DateTimeOffset.LocalDateTime, which converts
            // them to the host's time zone and drops the offset: a _from of 10:00 +00:00 on a host
            // at +02:00 is queried as 12:00.
            foreach (tPA_PrimaryKeyStringStringIntChanges pkChange in localPkChanges)
            {
                // Each changed row's anQId enters the identity map with -1; no counterpart
                // identity is looked up in this method.
                primaryKeyDataChanges.LocalToCentralChangeIdentityMap.Add(pkChange.anQId, -1);

                var oldPkDef = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                // ToDictionary gives each key object its own dictionary instance, so changing one
                // object's Definition leaves the shared _primaryKeyDefinition and the other
                // objects as they were; the entry values themselves are not cloned.
                oldPkDef.Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);

                // Values are keyed by the column names read from the change row itself; the
                // Definition copied above is not consulted here.
                oldPkDef.Values.Add(pkChange.StringColumnName1, pkChange.OldStringKey1);
                oldPkDef.Values.Add(pkChange.StringColumnName2, pkChange.OldStringKey2);
                oldPkDef.Values.Add(pkChange.IntColumnName1, pkChange.OldIntKey1);

                // The old key here and the new key below are filed under the same anQId, which is
                // the only thing linking them.
                primaryKeyDataChanges.LocalOldPrimaryKeyValues.Add(pkChange.anQId, oldPkDef);

                // A second, separate PrimaryKeyData is built instead of reusing oldPkDef, so old
                // and new values stay in distinct objects.
                var newPkDef = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                newPkDef.Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);

                newPkDef.Values.Add(pkChange.StringColumnName1, pkChange.NewStringKey1);
                newPkDef.Values.Add(pkChange.StringColumnName2, pkChange.NewStringKey2);
                newPkDef.Values.Add(pkChange.IntColumnName1, pkChange.NewIntKey1);

                primaryKeyDataChanges.LocalNewPrimaryKeyValues.Add(pkChange.anQId, newPkDef);
            }

            // [...] local PK deletes
            var localPkDeletes = await _localPkChangesRepository.GetPrimaryKeyStringStringIntDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            // A delete row carries one key only, so it yields a single PrimaryKeyData filed under
            // its anQId, plus a -1 entry in the delete identity map.
            foreach (tPA_PrimaryKeyStringStringIntDeletes pkChange in localPkDeletes)
            {
                primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.Add(pkChange.anQId, -1);

                var pkDef = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                pkDef.Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);

                pkDef.Values.Add(pkChange.StringColumnName1, pkChange.StringKey1);
                pkDef.Values.Add(pkChange.StringColumnName2, pkChange.StringKey2);
                pkDef.Values.Add(pkChange.IntColumnName1, pkChange.IntKey1);

                primaryKeyDataChanges.LocalDeletedPrimaryKeyValues.Add(pkChange.anQId, pkDef);
            }
            #endregion

            #region remote
            // [...] central PK changes
            var centralPkChanges = await _centralDataRepository.GetPrimaryKeyStringStringIntChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            // The central side repeats the local steps with the central row types and fills the
            // Central members; central anQId values are stored apart from the local ones, so equal
            // numbers on the two sides do not collide.
            foreach (PrimaryKeyStringStringIntChanges pkChange in centralPkChanges)
            {
                primaryKeyDataChanges.CentralToLocalChangeIdentityMap.Add(pkChange.anQId, -1);

                var oldPkDef = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                oldPkDef.Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);

                oldPkDef.Values.Add(pkChange.StringColumnName1, pkChange.OldStringKey1);
                oldPkDef.Values.Add(pkChange.StringColumnName2, pkChange.OldStringKey2);
                oldPkDef.Values.Add(pkChange.IntColumnName1, pkChange.OldIntKey1);

                primaryKeyDataChanges.CentralOldPrimaryKeyValues.Add(pkChange.anQId, oldPkDef);

                var newPkDef = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                newPkDef.Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);

                newPkDef.Values.Add(pkChange.StringColumnName1, pkChange.NewStringKey1);
                newPkDef.Values.Add(pkChange.StringColumnName2, pkChange.NewStringKey2);
                newPkDef.Values.Add(pkChange.IntColumnName1, pkChange.NewIntKey1);

                primaryKeyDataChanges.CentralNewPrimaryKeyValues.Add(pkChange.anQId, newPkDef);
            }

            // [...] central PK deletes
            var centralPkDeletes = await _centralDataRepository.GetPrimaryKeyStringStringIntDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            // Central deletes fill CentralToLocalDeleteIdentityMap with -1 and
            // CentralDeletedPrimaryKeyValues with the deleted key.
            foreach (PrimaryKeyStringStringIntDeletes pkChange in centralPkDeletes)
            {
                primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.Add(pkChange.anQId, -1);

                var pkDef = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                pkDef.Definition = this._primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);

                pkDef.Values.Add(pkChange.StringColumnName1, pkChange.StringKey1);
                pkDef.Values.Add(pkChange.StringColumnName2, pkChange.StringKey2);
                pkDef.Values.Add(pkChange.IntColumnName1, pkChange.IntKey1);

                primaryKeyDataChanges.CentralDeletedPrimaryKeyValues.Add(pkChange.anQId, pkDef);
            }
            #endregion

            // If every query returned no rows, this is still a new object, holding only what
            // MappedPrimaryKeyChanges sets up itself.
            return primaryKeyDataChanges;
        }

        /// <summary>
        /// Builds the unmapped form: each change becomes an old/new pair and each delete a bare
        /// key, with no anQId kept. Here the key type is always CharCharInt rather than
        /// _primaryKeyDefinition.PrimaryKeyType, and central changes are read before local deletes;
        /// each query fills its own member, so this order does not change the result.
        /// </summary>
        public async Task<RegularPrimaryKeyChanges> LoadChanges()
        {
            var primaryKeyDataChanges = new RegularPrimaryKeyChanges();

            // [...] local PK changes
            var localPkChanges = await _localPkChangesRepository.GetPrimaryKeyStringStringIntChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            foreach (tPA_PrimaryKeyStringStringIntChanges pkChange in localPkChanges)
            {
                // Column definitions are added one at a time from the definition's Values through
                // AddColumnDefinition, instead of copying the whole dictionary as LoadPKChanges
                // does.
                var oldPkDef = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.CharCharInt);
                foreach (var def in this._primaryKeyDefinition.Definition.Values)
                {
                    oldPkDef.AddColumnDefinition(def);
                }

                // AddValue is used instead of Values.Add; the column names again come from the
                // change row.
                oldPkDef.AddValue(pkChange.StringColumnName1, pkChange.OldStringKey1);
                oldPkDef.AddValue(pkChange.StringColumnName2, pkChange.OldStringKey2);
                oldPkDef.AddValue(pkChange.IntColumnName1, pkChange.OldIntKey1);

                var newPkDef = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.CharCharInt);
                foreach (var def in this._primaryKeyDefinition.Definition.Values)
                {
                    newPkDef.AddColumnDefinition(def);
                }

                newPkDef.AddValue(pkChange.StringColumnName1, pkChange.NewStringKey1);
                newPkDef.AddValue(pkChange.StringColumnName2, pkChange.NewStringKey2);
                newPkDef.AddValue(pkChange.IntColumnName1, pkChange.NewIntKey1);

                // The old key is the first argument and the new key the second, which pairs them
                // without an id.
                primaryKeyDataChanges.LocalPrimaryKeyChanges.Add(oldPkDef, newPkDef);
            }

            // [...] central PK changes
            var centralPkChanges = await _centralDataRepository.GetPrimaryKeyStringStringIntChangesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            // Central changes follow the same steps as the local ones above but go into
            // CentralPrimaryKeyChanges.
            foreach (PrimaryKeyStringStringIntChanges pkChange in centralPkChanges)
            {
                var oldPkDef = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.CharCharInt);
                foreach (var def in this._primaryKeyDefinition.Definition.Values)
                {
                    oldPkDef.AddColumnDefinition(def);
                }

                oldPkDef.AddValue(pkChange.StringColumnName1, pkChange.OldStringKey1);
                oldPkDef.AddValue(pkChange.StringColumnName2, pkChange.OldStringKey2);
                oldPkDef.AddValue(pkChange.IntColumnName1, pkChange.OldIntKey1);

                var newPkDef = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.CharCharInt);
                foreach (var def in this._primaryKeyDefinition.Definition.Values)
                {
                    newPkDef.AddColumnDefinition(def);
                }

                newPkDef.AddValue(pkChange.StringColumnName1, pkChange.NewStringKey1);
                newPkDef.AddValue(pkChange.StringColumnName2, pkChange.NewStringKey2);
                newPkDef.AddValue(pkChange.IntColumnName1, pkChange.NewIntKey1);

                primaryKeyDataChanges.CentralPrimaryKeyChanges.Add(oldPkDef, newPkDef);
            }

            // [...] local PK deletes
            var localPkDeletes = await _localPkChangesRepository.GetPrimaryKeyStringStringIntDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            // Local deletes keep only the key; the row's anQId is dropped in this form.
            foreach (tPA_PrimaryKeyStringStringIntDeletes pkChange in localPkDeletes)
            {
                var pkDef = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.CharCharInt);
                foreach (var def in this._primaryKeyDefinition.Definition.Values)
                {
                    pkDef.AddColumnDefinition(def);
                }
                // Deletes use the single-key fields StringKey1, StringKey2 and IntKey1 instead of
                // the Old and New fields.
                pkDef.AddValue(pkChange.StringColumnName1, pkChange.StringKey1);
                pkDef.AddValue(pkChange.StringColumnName2, pkChange.StringKey2);
                pkDef.AddValue(pkChange.IntColumnName1, pkChange.IntKey1);

                primaryKeyDataChanges.LocalPrimaryKeyDeletes.Add(pkDef);
            }

            // [...] central PK deletes
            var centralPkDeletes = await _centralDataRepository.GetPrimaryKeyStringStringIntDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);

            // Central deletes mirror the local ones and fill CentralPrimaryKeyDeletes.
            foreach (PrimaryKeyStringStringIntDeletes pkChange in centralPkDeletes)
            {
                var pkDef = new PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType.CharCharInt);

                foreach (var def in this._primaryKeyDefinition.Definition.Values)
                {
                    pkDef.AddColumnDefinition(def);
                }

                pkDef.AddValue(pkChange.StringColumnName1, pkChange.StringKey1);
                pkDef.AddValue(pkChange.StringColumnName2, pkChange.StringKey2);
                pkDef.AddValue(pkChange.IntColumnName1, pkChange.IntKey1);

                primaryKeyDataChanges.CentralPrimaryKeyDeletes.Add(pkDef);
            }

            // With no rows from any query, the returned object holds only what
            // RegularPrimaryKeyChanges sets up itself.
            return primaryKeyDataChanges;
        }
    }
}
