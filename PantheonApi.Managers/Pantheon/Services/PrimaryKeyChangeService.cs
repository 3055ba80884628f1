    /*
     * Collects the primary-key changes recorded for one table within a SourceTransfer's From–To
     * window and resolves each changed row's counterpart id on the other side through the identity
     * map. LoadMappedPrimaryKeyDataChanges gets a loader for the table from
     * PrimaryKeyChangeLoaderFactory and lets it fill four dictionaries keyed by local or central
     * ids. It then looks those ids up in the identity map repository in batches and writes the
     * matched counterpart ids into the dictionary values. GeneratePrimaryKeyChange orients the
     * result for the sync direction by choosing which maps count as source-to-destination.
     */
    using System.Collections.Generic;
using System.Threading.Tasks;
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonApi.Managers.Helpers;
using PantheonApi.Managers.Pantheon.Interfaces;
using PantheonApi.Managers.Pantheon.Models;
using MoreLinq;
using System;
using System.Linq;

namespace PantheonApi.Managers.Pantheon.Services
{
    public class PrimaryKeyChangeService : IPrimaryKeyChangeService
    {
        private readonly IPantheonRemoteDataRepository _remoteDataRepository;
        private readonly IPantheonChangeTrackingRepository _changeTrackingRepository;
        private readonly IIdentityMapRepository _identityMapRepository;

        public PrimaryKeyChangeService(
            IPantheonRemoteDataRepository remoteDataRepository,
            IPantheonChangeTrackingRepository changeTrackingRepository,
            IIdentityMapRepository identityMapRepository)
        {
            _remoteDataRepository = remoteDataRepository;
            _changeTrackingRepository = changeTrackingRepository;
            _identityMapRepository = identityMapRepository;
        }

        #region IPrimaryKeyChangeService Members

        public async Task<PrimaryKeyChange> GeneratePrimaryKeyChange(SourceTransfer sourceTransfer, bool centralToLocal)
        {
            var primaryKeyDataChanges = await LoadMappedPrimaryKeyDataChanges(sourceTransfer.From, sourceTransfer.To, sourceTransfer.TableName, sourceTransfer.PrimaryKeyDefinition);
            // By default local is the source and central the destination, so the local-to-central
            // maps fill the SourceToDestination properties.
            var pkChange = new PrimaryKeyChange
            {
                SourceToDestinationChangeIdentityMap = primaryKeyDataChanges.LocalToCentralChangeIdentityMap,
                SourceToDestinationDeleteIdentityMap = primaryKeyDataChanges.LocalToCentralDeleteIdentityMap,
                DestinationToSourceChangeIdentityMap = primaryKeyDataChanges.CentralToLocalChangeIdentityMap,
                DestinationToSourceDeleteIdentityMap = primaryKeyDataChanges.CentralToLocalDeleteIdentityMap,
                LocalOldPrimaryKeyValues = primaryKeyDataChanges.LocalOldPrimaryKeyValues,
                LocalNewPrimaryKeyValues = primaryKeyDataChanges.LocalNewPrimaryKeyValues,
                LocalDeletedPrimaryKeyValues = primaryKeyDataChanges.LocalDeletedPrimaryKeyValues,
                CentralOldPrimaryKeyValues = primaryKeyDataChanges.CentralOldPrimaryKeyValues,
                CentralNewPrimaryKeyValues = primaryKeyDataChanges.CentralNewPrimaryKeyValues,
                CentralDeletedPrimaryKeyValues = primaryKeyDataChanges.CentralDeletedPrimaryKeyValues
            };
            // For a central-to-local run only the four identity maps swap sides; the Local and
            // Central old, new and deleted key values keep their names whatever the direction.
            if (centralToLocal)
            {
                pkChange.SourceToDestinationChangeIdentityMap = primaryKeyDataChanges.CentralToLocalChangeIdentityMap;
                pkChange.SourceToDestinationDeleteIdentityMap = primaryKeyDataChanges.CentralToLocalDeleteIdentityMap;
                pkChange.DestinationToSourceChangeIdentityMap = primaryKeyDataChanges.LocalToCentralChangeIdentityMap;
                pkChange.DestinationToSourceDeleteIdentityMap = primaryKeyDataChanges.LocalToCentralDeleteIdentityMap;
            }
            return pkChange;
        }

        #endregion

        private async Task<MappedPrimaryKeyChanges> LoadMappedPrimaryKeyDataChanges(DateTimeOffset from, DateTimeOffset to, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition)
        {
            var loader = PrimaryKeyChangeLoaderFactory.GetLoader(_changeTrackingRepository, _remoteDataRepository, tableName, from, to, primaryKeyDefinition);
            MappedPrimaryKeyChanges primaryKeyDataChanges = await loader.LoadPKChanges();

            // An id present in both the change and the delete map appears twice in this list and
            // is sent twice to the repository.
            List<int> localAnQIds = new List<int>();
            localAnQIds.AddRange(primaryKeyDataChanges.LocalToCentralChangeIdentityMap.Keys);
            localAnQIds.AddRange(primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.Keys);

            List<int> centralAnQIds = new List<int>();
            centralAnQIds.AddRange(primaryKeyDataChanges.CentralToLocalChangeIdentityMap.Keys);
            centralAnQIds.AddRange(primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.Keys);

            List<tPA_SyncIdentityMap> localToCentralIdentityMap = new List<tPA_SyncIdentityMap>();
            List<tPA_SyncIdentityMap> centralToLocalIdentityMap = new List<tPA_SyncIdentityMap>();

            var skip = 0;
            // Ids go to GetIdentityMap at most 1000 per call. For 2500 local ids the loop queries
            // 1000, 1000 and 500, and the fourth Skip(3000) yields nothing, ending the loop; an
            // empty list means no query at all.
            var take = 1000;
            var localAnQIdsBatch = localAnQIds.Skip(skip).Take(take);
            // Passed as false for the local-id batches and set to true before each central-id
            // batch below.
            bool loadCentral = false;
            while (localAnQIdsBatch.Any())
            {
                var localToCentralBatch = await _identityMapRepository.GetIdentityMap(tableName, localAnQIdsBatch.ToList(), loadCentral);
                localToCentralIdentityMap.AddRange(localToCentralBatch);
                skip += take;
                localAnQIdsBatch = localAnQIds.Skip(skip).Take(take);
            }

            skip = 0;
            var centralAnQIdsBatch = centralAnQIds.Skip(skip).Take(take);
            while (centralAnQIdsBatch.Any())
            {
                loadCentral = true;
                var centralToLocalBatch = await _identityMapRepository.GetIdentityMap(tableName, centralAnQIdsBatch.ToList(), loadCentral);
                centralToLocalIdentityMap.AddRange(centralToLocalBatch);
                skip += take;
                centralAnQIdsBatch = centralAnQIds.Skip(skip).Take(take);
            }

            // Each identity map row overwrites the value for its local id in whichever local map
            // holds that id, possibly both; ids with no identity map row keep the value the loader
            // gave them.
            foreach (tPA_SyncIdentityMap identityMap in localToCentralIdentityMap)
            {
                if (primaryKeyDataChanges.LocalToCentralChangeIdentityMap.ContainsKey(identityMap.anLocalAnQId))
                {
                    primaryKeyDataChanges.LocalToCentralChangeIdentityMap[identityMap.anLocalAnQId] = identityMap.anCentralAnQId;
                }
                if (primaryKeyDataChanges.LocalToCentralDeleteIdentityMap.ContainsKey(identityMap.anLocalAnQId))
                {
                    primaryKeyDataChanges.LocalToCentralDeleteIdentityMap[identityMap.anLocalAnQId] = identityMap.anCentralAnQId;
                }
            }
            // Same resolution in the opposite direction: the keys are central ids and the stored
            // value becomes the matching local id.
            foreach (tPA_SyncIdentityMap identityMap in centralToLocalIdentityMap)
            {
                if (primaryKeyDataChanges.CentralToLocalChangeIdentityMap.ContainsKey(identityMap.anCentralAnQId))
                {
                    primaryKeyDataChanges.CentralToLocalChangeIdentityMap[identityMap.anCentralAnQId] = identityMap.anLocalAnQId;
                }
                if (primaryKeyDataChanges.CentralToLocalDeleteIdentityMap.ContainsKey(identityMap.anCentralAnQId))
                {
                    primaryKeyDataChanges.CentralToLocalDeleteIdentityMap[identityMap.anCentralAnQId] = identityMap.anLocalAnQId;
                }
            }

            // The dictionaries are updated in place, so the returned object is the same instance
            // the loader produced.
            return primaryKeyDataChanges;
        }
    }
}
