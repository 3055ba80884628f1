/*
 * Reads primary-key changes and primary-key deletes for one table within a time window from a
 * local change-tracking repository and from a central repository. Each returned row has two string
 * key columns, and each row becomes PrimaryKeyData objects built from the key definition.
 * LoadPKChanges files every result under the row's anQId in MappedPrimaryKeyChanges, while
 * LoadChanges builds RegularPrimaryKeyChanges as old/new pairs and delete lists with no ids. Both
 * methods use the table name, window and definition that the constructor hands to the base class,
 * and they await their four queries one after another.
 */
using System.Linq;
using System.Threading.Tasks;
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonSync.Common.Enumerations;

namespace PantheonApi.Managers.Helpers
{
    /// <summary>
    /// Loader for tables whose primary key is two string columns; only the StringString repository
    /// queries are used, so the definition passed in is expected to describe such a key.
    /// </summary>
    public class PrimaryKeyChangeLoaderCharChar : PrimaryKeyChangeLoaderBase, IPrimaryKeyChangeLoader
    {
        /// <summary>
        /// Adds no state of its own; every argument goes straight to the base constructor, and both
        /// load methods read the resulting fields.
        /// </summary>
        public PrimaryKeyChangeLoaderCharChar(IPantheonChangeTrackingRepository localPkChangesRepository,
            IPantheonRemoteDataRepository centralDataRepository, string tableName, System.DateTimeOffset @from,
            System.DateTimeOffset to, PrimaryKeyDefinitionData primaryKeyDefinition)
            : base(
                localPkChangesRepository, centralDataRepository, tableName, from, to,
                primaryKeyDefinition)
        {
        }

        /// <summary>
        ///     Load primary key changes and deletes based on the date range
        /// </summary>
        /// <returns></returns>
        public async Task<MappedPrimaryKeyChanges> LoadPKChanges()
        {
            // One result object collects all four sources, each kept in its own set of maps keyed
            // by anQId.
            var primaryKeyDataChanges = new MappedPrimaryKeyChanges();

            // load pkchanges
            var pkStringChanges =
                await _localPkChangesRepository.GetPrimaryKeyStringStringChangesAsync(_tableName, _from.LocalDateTime,
                    _to.LocalDateTime);

            foreach (var pkStringStringChange in pkStringChanges)
            {
                // Each local change id is entered with -1; nothing in this method changes that
                // value.
                primaryKeyDataChanges.LocalToCentralChangeIdentityMap.Add(pkStringStringChange.anQId, -1);

                // ToDictionary gives every PrimaryKeyData its own copy of the definition map, so
                // changing one object's Definition does not affect the shared definition or the
                // other objects. The key type comes from the definition here, whereas LoadChanges
                // fixes it to StringString.
                var primaryKeyChangeOld = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key,
                        def => def.Value)
                };

                // Values is keyed by the column names carried on the row itself, not by names from
                // the definition, so the row and the definition must name the same columns.
                primaryKeyChangeOld.Values.Add(pkStringStringChange.StringColumnName1,
                    pkStringStringChange.OldStringKey1);
                primaryKeyChangeOld.Values.Add(pkStringStringChange.StringColumnName2,
                    pkStringStringChange.OldStringKey2);

                // The old key and the new key are stored in separate maps under the same anQId,
                // which is how a caller pairs them.
                primaryKeyDataChanges.LocalOldPrimaryKeyValues.Add(pkStringStringChange.anQId, primaryKeyChangeOld);

                // A second, independent object holds the post-change key for the same row.
                var primaryKeyChangeNew = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key,
                        def => def.Value)
                };

                primaryKeyChangeNew.Values.Add(pkStringStringChange.StringColumnName1,
                    pkStringStringChange.NewStringKey1);
                primaryKeyChangeNew.Values.Add(pkStringStringChange.StringColumnName2,
                    pkStringStringChange.NewStringKey2);

                primaryKeyDataChanges.LocalNewPrimaryKeyValues.Add(pkStringStringChange.anQId, primaryKeyChangeNew);
            }

            // load pkdeletes
            var pkStringDeletes =
                await _localPkChangesRepository.GetPrimaryKeyStringStringDeletesAsync(_tableName, _from.LocalDateTime,
                    _to.LocalDateTime);

            foreach (var pkdelete in pkStringDeletes)
            {
                // Deletes use their own identity map, separate from the change map above, also
                // starting every id at -1.
                primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.Add(pkdelete.anQId, -1);

                var deletedPrimaryKeyData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key,
                        def => def.Value)
                };

                // A delete row carries only the key that was removed, so there is no old/new pair.
                deletedPrimaryKeyData.Values.Add(pkdelete.StringColumnName1,
                    pkdelete.StringKey1);
                deletedPrimaryKeyData.Values.Add(pkdelete.StringColumnName2,
                    pkdelete.StringKey2);

                primaryKeyDataChanges.LocalDeletedPrimaryKeyValues.Add(pkdelete.anQId, deletedPrimaryKeyData);
            }

            // load central changes
            var pkStringChangesCentral =
                await
                    _centralDataRepository.GetPrimaryKeyStringStringChangesAsync(_tableName, _from.LocalDateTime,
                        _to.LocalDateTime);

            foreach (var pkStringStringChange in pkStringChangesCentral)
            {
                // Central change ids go into CentralToLocalChangeIdentityMap, mirroring the
                // local-to-central map filled for local changes.
                primaryKeyDataChanges.CentralToLocalChangeIdentityMap.Add(pkStringStringChange.anQId, -1);

                var primaryKeyChangeOld = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key,
                        def => def.Value)
                };

                primaryKeyChangeOld.Values.Add(pkStringStringChange.StringColumnName1,
                    pkStringStringChange.OldStringKey1);
                primaryKeyChangeOld.Values.Add(pkStringStringChange.StringColumnName2,
                    pkStringStringChange.OldStringKey2);

                // Built exactly like the local case but stored in the Central maps, so ids from
                // the two sources never share a map.
                primaryKeyDataChanges.CentralOldPrimaryKeyValues.Add(pkStringStringChange.anQId, primaryKeyChangeOld);

                var primaryKeyChangeNew = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key,
                        def => def.Value)
                };

                primaryKeyChangeNew.Values.Add(pkStringStringChange.StringColumnName1,
                    pkStringStringChange.NewStringKey1);
                primaryKeyChangeNew.Values.Add(pkStringStringChange.StringColumnName2,
                    pkStringStringChange.NewStringKey2);

                primaryKeyDataChanges.CentralNewPrimaryKeyValues.Add(pkStringStringChange.anQId, primaryKeyChangeNew);
            }

            // load central deletes
            var pkStringDeletesCentral =
                await
                    _centralDataRepository.GetPrimaryKeyStringStringDeletesAsync(_tableName, _from.LocalDateTime,
                        _to.LocalDateTime);

            // Central deletes follow the same shape as local deletes and land in
            // CentralDeletedPrimaryKeyValues.
            foreach (var pkdelete in pkStringDeletesCentral)
            {
                primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.Add(pkdelete.anQId, -1);

                var deletedPrimaryKeyData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType)
                {
                    Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key,
                        def => def.Value)
                };

                deletedPrimaryKeyData.Values.Add(pkdelete.StringColumnName1,
                    pkdelete.StringKey1);
                deletedPrimaryKeyData.Values.Add(pkdelete.StringColumnName2,
                    pkdelete.StringKey2);

                primaryKeyDataChanges.CentralDeletedPrimaryKeyValues.Add(pkdelete.anQId, deletedPrimaryKeyData);
            }

            // Each of the four parts holds whatever its query returned; an empty query leaves its
            // maps empty.
            return primaryKeyDataChanges;
        }

        /// <summary>
        ///     Load primary key changes on charchar keys(regular)
        /// </summary>
        /// <returns></returns>
        public async Task<RegularPrimaryKeyChanges> LoadChanges()
        {
            // Unlike LoadPKChanges, this result keeps no anQId and no identity map, only key
            // objects.
            var primaryKeyDataChanges = new RegularPrimaryKeyChanges();

            // load pkchanges
            var pkStringChanges =
                await _localPkChangesRepository.GetPrimaryKeyStringStringChangesAsync(_tableName, _from.LocalDateTime,
                    _to.LocalDateTime);

            // The four sources are read in the order local changes, central changes, local
            // deletes, central deletes, which differs from LoadPKChanges but fills separate
            // collections, so the order does not affect the result.
            foreach (var pkStringStringChange in pkStringChanges)
            {
                // The key type is fixed to StringString here instead of being taken from the
                // definition.
                var primaryKeyChangeOld = new PrimaryKeyData(PrimaryKeyType.StringString);
                // Only the values of the definition map are passed in, one AddColumnDefinition
                // call each; the map's keys are not used.
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    primaryKeyChangeOld.AddColumnDefinition(def);
                }

                // AddValue is used here instead of writing to Values directly; the column names
                // again come from the row.
                primaryKeyChangeOld.AddValue(pkStringStringChange.StringColumnName1,
                    pkStringStringChange.OldStringKey1);
                primaryKeyChangeOld.AddValue(pkStringStringChange.StringColumnName2,
                    pkStringStringChange.OldStringKey2);

                var primaryKeyChangeNew = new PrimaryKeyData(PrimaryKeyType.StringString);
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    primaryKeyChangeNew.AddColumnDefinition(def);
                }

                primaryKeyChangeNew.AddValue(pkStringStringChange.StringColumnName1,
                    pkStringStringChange.NewStringKey1);
                primaryKeyChangeNew.AddValue(pkStringStringChange.StringColumnName2,
                    pkStringStringChange.NewStringKey2);

                // The old key object is stored with the new key object, so each change is one
                // old/new pair.
                primaryKeyDataChanges.LocalPrimaryKeyChanges.Add(primaryKeyChangeOld, primaryKeyChangeNew);
            }

            // load pkchanges from central
            var pkStringChangesCentral =
                await
                    _centralDataRepository.GetPrimaryKeyStringStringChangesAsync(_tableName, _from.LocalDateTime,
                        _to.LocalDateTime);

            // Central changes are built the same way as local ones and kept apart in
            // CentralPrimaryKeyChanges.
            foreach (var pkStringStringChange in pkStringChangesCentral)
            {
                var primaryKeyChangeOld = new PrimaryKeyData(PrimaryKeyType.StringString);
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    primaryKeyChangeOld.AddColumnDefinition(def);
                }

                primaryKeyChangeOld.AddValue(pkStringStringChange.StringColumnName1,
                    pkStringStringChange.OldStringKey1);
                primaryKeyChangeOld.AddValue(pkStringStringChange.StringColumnName2,
                    pkStringStringChange.OldStringKey2);

                var primaryKeyChangeNew = new PrimaryKeyData(PrimaryKeyType.StringString);
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    primaryKeyChangeNew.AddColumnDefinition(def);
                }

                primaryKeyChangeNew.AddValue(pkStringStringChange.StringColumnName1,
                    pkStringStringChange.NewStringKey1);
                primaryKeyChangeNew.AddValue(pkStringStringChange.StringColumnName2,
                    pkStringStringChange.NewStringKey2);

                primaryKeyDataChanges.CentralPrimaryKeyChanges.Add(primaryKeyChangeOld, primaryKeyChangeNew);
            }

            // load pkdeletes
            var pkStringDeletes =
                await _localPkChangesRepository.GetPrimaryKeyStringStringDeletesAsync(_tableName, _from.LocalDateTime,
                    _to.LocalDateTime);

            // Local deletes produce only a single key object per row, holding the key that was
            // removed.
            foreach (var pkdelete in pkStringDeletes)
            {
                var primaryKeyChangeOld = new PrimaryKeyData(PrimaryKeyType.StringString);
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    primaryKeyChangeOld.AddColumnDefinition(def);
                }

                primaryKeyChangeOld.AddValue(pkdelete.StringColumnName1,
                    pkdelete.StringKey1);
                primaryKeyChangeOld.AddValue(pkdelete.StringColumnName2,
                    pkdelete.StringKey2);

                // Deletes are added as a plain list of keys with nothing pairing them to a row id.
                primaryKeyDataChanges.LocalPrimaryKeyDeletes.Add(primaryKeyChangeOld);
            }

            // load pkdeletes from central
            var pkStringDeletesCentral =
                await
                    _centralDataRepository.GetPrimaryKeyStringStringDeletesAsync(_tableName, _from.LocalDateTime,
                        _to.LocalDateTime);

            // Central deletes mirror the local ones and go to CentralPrimaryKeyDeletes.
            foreach (var pkdelete in pkStringDeletesCentral)
            {
                var primaryKeyChangeOld = new PrimaryKeyData(PrimaryKeyType.StringString);
                foreach (var def in _primaryKeyDefinition.Definition.Values)
                {
                    primaryKeyChangeOld.AddColumnDefinition(def);
                }

                primaryKeyChangeOld.AddValue(pkdelete.StringColumnName1,
                    pkdelete.StringKey1);
                primaryKeyChangeOld.AddValue(pkdelete.StringColumnName2,
                    pkdelete.StringKey2);

                primaryKeyDataChanges.CentralPrimaryKeyDeletes.Add(primaryKeyChangeOld);
            }
            // Returned after all four queries have completed; any collection stays empty when its
            // query returned no rows.
            return primaryKeyDataChanges;
        }
    }
}
