using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonSync.Common.Enumerations;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Helpers
{
    /// <summary>
    /// Loads primary-key changes and deletes for tables keyed by one string column and two int
    /// columns. It reads from both the local change-tracking store and the central store, within
    /// the from-to window given at construction.
    /// </summary>
    public class PrimaryKeyChangeLoaderCharIntInt : PrimaryKeyChangeLoaderBase, IPrimaryKeyChangeLoader
    {
        /// <summary>
        /// Holds no state of its own; every argument is passed to the base class.
        /// </summary>
        public PrimaryKeyChangeLoaderCharIntInt(
            IPantheonChangeTrackingRepository localPkChangesRepository,
            IPantheonRemoteDataRepository centralDataRepository,
            string tableName,
            System.DateTimeOffset from,
            System.DateTimeOffset to,
            PrimaryKeyDefinitionData primaryKeyDefinition) : 
            base(localPkChangesRepository, 
                centralDataRepository,
                tableName, 
                from, 
                to, 
                primaryKeyDefinition)
        {
        }

        /// <summary>
        /// Builds maps keyed by each row's anQId, kept separate for local changes, local deletes,
        /// central changes and central deletes. With no rows in the window every map stays empty,
        /// and the result is still returned rather than null.
        /// </summary>
        public async Task<MappedPrimaryKeyChanges> LoadPKChanges()
        {
            MappedPrimaryKeyChanges primaryKeyDataChanges = new MappedPrimaryKeyChanges();

            // The window is passed as LocalDateTime, which converts each DateTimeOffset to this
            // machine's time zone and drops the offset. Change times in both stores are therefore
            // compared against local wall-clock values.
            var localInserts = await _localPkChangesRepository.GetPrimaryKeyStringIntIntChangesAsync(this._tableName, this._from.LocalDateTime, this._to.LocalDateTime);
            // Despite the variable name, each row is a key change that carries both the old and
            // the new key values.
            foreach (tPA_PrimaryKeyStringIntIntChanges pkData in localInserts)
            {
                // Every identity entry starts at -1; this method never sets the counterpart id.
                primaryKeyDataChanges.LocalToCentralChangeIdentityMap.Add(pkData.anQId, -1);

                PrimaryKeyData oldPkData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                // ToDictionary gives each key object its own dictionary, so changing one entry's
                // Definition leaves the shared definition and the other entries untouched.
                oldPkData.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                // Values are keyed by the column names carried on the row itself, not by names
                // taken from the definition.
                oldPkData.Values.Add(pkData.StringColumnName1, pkData.OldStringKey1);
                oldPkData.Values.Add(pkData.IntColumnName1, pkData.OldIntKey1);
                oldPkData.Values.Add(pkData.IntColumnName2, pkData.OldIntKey2);
                primaryKeyDataChanges.LocalOldPrimaryKeyValues.Add(pkData.anQId, oldPkData);

                PrimaryKeyData newPkData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                newPkData.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                newPkData.Values.Add(pkData.StringColumnName1, pkData.NewStringKey1);
                newPkData.Values.Add(pkData.IntColumnName1, pkData.NewIntKey1);
                newPkData.Values.Add(pkData.IntColumnName2, pkData.NewIntKey2);
                primaryKeyDataChanges.LocalNewPrimaryKeyValues.Add(pkData.anQId, newPkData);
            }

            // Deletes carry only the key values at the time of deletion, so one PrimaryKeyData is
            // built per row instead of an old/new pair.
            var localDeletes = await _localPkChangesRepository.GetPrimaryKeyStringIntIntDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (tPA_PrimaryKeyStringIntIntDeletes pkData in localDeletes)
            {
                primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.Add(pkData.anQId, -1);

                PrimaryKeyData deletedPkData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                deletedPkData.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                deletedPkData.Values.Add(pkData.StringColumnName1, pkData.StringKey1);
                deletedPkData.Values.Add(pkData.IntColumnName1, pkData.IntKey1);
                deletedPkData.Values.Add(pkData.IntColumnName2, pkData.IntKey2);
                primaryKeyDataChanges.LocalDeletedPrimaryKeyValues.Add(pkData.anQId, deletedPkData);
            }

            // Central rows use the central model types, but they are mapped exactly as the local
            // rows are.
            var remoteInserts = await _centralDataRepository.GetPrimaryKeyStringIntIntChangesAsync(this._tableName, this._from.LocalDateTime, this._to.LocalDateTime);
            foreach (PrimaryKeyStringIntIntChanges pkData in remoteInserts)
            {
                primaryKeyDataChanges.CentralToLocalChangeIdentityMap.Add(pkData.anQId, -1);

                PrimaryKeyData oldPkData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                oldPkData.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                oldPkData.Values.Add(pkData.StringColumnName1, pkData.OldStringKey1);
                oldPkData.Values.Add(pkData.IntColumnName1, pkData.OldIntKey1);
                oldPkData.Values.Add(pkData.IntColumnName2, pkData.OldIntKey2);
                primaryKeyDataChanges.CentralOldPrimaryKeyValues.Add(pkData.anQId, oldPkData);

                PrimaryKeyData newPkData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                newPkData.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                newPkData.Values.Add(pkData.StringColumnName1, pkData.NewStringKey1);
                newPkData.Values.Add(pkData.IntColumnName1, pkData.NewIntKey1);
                newPkData.Values.Add(pkData.IntColumnName2, pkData.NewIntKey2);
                primaryKeyDataChanges.CentralNewPrimaryKeyValues.Add(pkData.anQId, newPkData);
            }

            var remoteDeletes = await _centralDataRepository.GetPrimaryKeyStringIntIntDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (PrimaryKeyStringIntIntDeletes pkData in remoteDeletes)
            {
                primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.Add(pkData.anQId, -1);

                PrimaryKeyData deletedPkData = new PrimaryKeyData(_primaryKeyDefinition.PrimaryKeyType);
                deletedPkData.Definition = _primaryKeyDefinition.Definition.ToDictionary(def => def.Key, def => def.Value);
                deletedPkData.Values.Add(pkData.StringColumnName1, pkData.StringKey1);
                deletedPkData.Values.Add(pkData.IntColumnName1, pkData.IntKey1);
                deletedPkData.Values.Add(pkData.IntColumnName2, pkData.IntKey2);
                primaryKeyDataChanges.CentralDeletedPrimaryKeyValues.Add(pkData.anQId, deletedPkData);
            }

            return primaryKeyDataChanges;
        }

        /// <summary>
        /// Unlike LoadPKChanges, this pairs old and new key data directly and keeps deletes as
        /// plain lists, with no anQId and no identity maps.
        /// </summary>
        public async Task<RegularPrimaryKeyChanges> LoadChanges()
        {
            RegularPrimaryKeyChanges primaryKeyDataChanges = new RegularPrimaryKeyChanges();

            var localInserts = await _localPkChangesRepository.GetPrimaryKeyStringIntIntChangesAsync(this._tableName, this._from.LocalDateTime, this._to.LocalDateTime);
            foreach (tPA_PrimaryKeyStringIntIntChanges pkData in localInserts)
            {
                // The key type is fixed to Char_Int_Int here, matching the one string and two int
                // values this loader reads. LoadPKChanges takes the type from the definition
                // instead.
                PrimaryKeyData oldPkData = new PrimaryKeyData(PrimaryKeyType.Char_Int_Int);
                // Column definitions go through AddColumnDefinition one at a time rather than
                // being assigned as a copied dictionary.
                foreach (var definition in _primaryKeyDefinition.Definition.Values)
                {
                    oldPkData.AddColumnDefinition(definition);
                }
                oldPkData.AddValue(pkData.StringColumnName1, pkData.OldStringKey1);
                oldPkData.AddValue(pkData.IntColumnName1, pkData.OldIntKey1);
                oldPkData.AddValue(pkData.IntColumnName2, pkData.OldIntKey2);

                PrimaryKeyData newPkData = new PrimaryKeyData(PrimaryKeyType.Char_Int_Int);
                foreach (var definition in _primaryKeyDefinition.Definition.Values)
                {
                    newPkData.AddColumnDefinition(definition);
                }
                newPkData.AddValue(pkData.StringColumnName1, pkData.NewStringKey1);
                newPkData.AddValue(pkData.IntColumnName1, pkData.NewIntKey1);
                newPkData.AddValue(pkData.IntColumnName2, pkData.NewIntKey2);

                // The old key data is the first argument and the new key data is the second.
                primaryKeyDataChanges.LocalPrimaryKeyChanges.Add(oldPkData, newPkData);
            }

            var remoteInserts = await _centralDataRepository.GetPrimaryKeyStringIntIntChangesAsync(this._tableName, this._from.LocalDateTime, this._to.LocalDateTime);
            foreach (PrimaryKeyStringIntIntChanges pkData in remoteInserts)
            {
                PrimaryKeyData oldPkData = new PrimaryKeyData(PrimaryKeyType.Char_Int_Int);
                foreach (var definition in _primaryKeyDefinition.Definition.Values)
                {
                    oldPkData.AddColumnDefinition(definition);
                }
                oldPkData.AddValue(pkData.StringColumnName1, pkData.OldStringKey1);
                oldPkData.AddValue(pkData.IntColumnName1, pkData.OldIntKey1);
                oldPkData.AddValue(pkData.IntColumnName2, pkData.OldIntKey2);

                PrimaryKeyData newPkData = new PrimaryKeyData(PrimaryKeyType.Char_Int_Int);
                foreach (var definition in _primaryKeyDefinition.Definition.Values)
                {
                    newPkData.AddColumnDefinition(definition);
                }
                newPkData.AddValue(pkData.StringColumnName1, pkData.NewStringKey1);
                newPkData.AddValue(pkData.IntColumnName1, pkData.NewIntKey1);
                newPkData.AddValue(pkData.IntColumnName2, pkData.NewIntKey2);

                primaryKeyDataChanges.CentralPrimaryKeyChanges.Add(oldPkData, newPkData);
            }

            var localDeletes = await _localPkChangesRepository.GetPrimaryKeyStringIntIntDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (tPA_PrimaryKeyStringIntIntDeletes pkData in localDeletes)
            {
                PrimaryKeyData deletedPkData = new PrimaryKeyData(PrimaryKeyType.Char_Int_Int);
                foreach (var definition in _primaryKeyDefinition.Definition.Values)
                {
                    deletedPkData.AddColumnDefinition(definition);
                }
                deletedPkData.AddValue(pkData.StringColumnName1, pkData.StringKey1);
                deletedPkData.AddValue(pkData.IntColumnName1, pkData.IntKey1);
                deletedPkData.AddValue(pkData.IntColumnName2, pkData.IntKey2);

                primaryKeyDataChanges.LocalPrimaryKeyDeletes.Add(deletedPkData);
            }

            var remoteDeletes = await _centralDataRepository.GetPrimaryKeyStringIntIntDeletesAsync(_tableName, _from.LocalDateTime, _to.LocalDateTime);
            foreach (PrimaryKeyStringIntIntDeletes pkData in remoteDeletes)
            {
                PrimaryKeyData deletedPkData = new PrimaryKeyData(PrimaryKeyType.Char_Int_Int);
                foreach (var definition in _primaryKeyDefinition.Definition.Values)
                {
                    deletedPkData.AddColumnDefinition(definition);
                }
                deletedPkData.AddValue(pkData.StringColumnName1, pkData.StringKey1);
                deletedPkData.AddValue(pkData.IntColumnName1, pkData.IntKey1);
                deletedPkData.AddValue(pkData.IntColumnName2, pkData.IntKey2);

                primaryKeyDataChanges.CentralPrimaryKeyDeletes.Add(deletedPkData);
            }

            return primaryKeyDataChanges;
        }
    }
}
