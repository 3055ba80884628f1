/*
 * Synchronizes item type records in both directions between the RC database and the Pantheon side,
 * which is reached through RcApiClient. process first links unmapped RC rows to Pantheon ids by
 * matching their trimmed codes, then runs _syncItemTypes. That method pages through Pantheon item
 * types changed in the window, merges each page against the mapped RC rows, and applies RC
 * inserts, updates and deletes plus Pantheon updates. It then pages through RC rows changed in the
 * window and pushes inserts and updates to Pantheon, recording a mapping for each row Pantheon
 * reports as inserted. The tRA_SyncDataMapping rows, which pair a local_id with a pantheon_id, are
 * the shared state that ties the phases together, so mapping initialization has to run before both
 * passes.
 */
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.DbModels.RC.Master;
using PantheonApi.Data.Repositories.RcRepositories;
using PantheonApi.RaClientServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PantheonApi.Data.Repositories.RcRepositories.Master;
using static PantheonApi.Common.SynchronizationConcepts;
using Encryption;
using PantheonApi.Common;
using MoreLinq;

namespace PantheonApi.Managers.RC.Processors
{
    /// <summary>
    /// Each instance holds one mapping repository, API client and master repository, and reuses
    /// them for every call to process.
    /// </summary>
    public class ItemTypeProcessor
    {
        /// <summary>
        /// Page size for both the Pantheon pages and the RC pages in _syncItemTypes; skip advances
        /// by this value, so the pages cover rows 0–999, then 1000–1999, and so on.
        /// </summary>
        private static readonly int ITEM_TYPES_BATCH_SIZE = 1000;
        /// <summary>
        /// Number of codes sent per request while building the initial mapping. It is handed to
        /// MoreLinq's Batch, which requires a positive size.
        /// </summary>
        private readonly int CODE_ID_MAP_BATCH_SIZE;
        private RcMasterRepository _rcMasterRepository;
        private RcApiClient apiClient;
        private RcDataMappingRepository rcDataMappingManager;

        /// <summary>
        /// Only stores the dependencies and the batch size; no calls are made here.
        /// </summary>
        public ItemTypeProcessor(
            RcMasterRepository rcMasterRepository,
            RcApiClient apiClient,
            RcDataMappingRepository rcDataMappingManager,
            int CODE_ID_MAP_BATCH_SIZE
            )
        {
            _rcMasterRepository = rcMasterRepository;
            this.apiClient = apiClient;
            this.rcDataMappingManager = rcDataMappingManager;
            this.CODE_ID_MAP_BATCH_SIZE = CODE_ID_MAP_BATCH_SIZE;
        }

        /// <summary>
        /// Returns -1 when mapping initialization throws InvalidOperationException; otherwise it
        /// returns whatever _syncItemTypes returns, which is either an affected-row count or a
        /// ResponseCodes value.
        /// </summary>
        public async Task<int> process(
           int masterSiteId,
           int localSiteId,
           DateTime lastSynchronizationTime,
           DateTime currentTime,
           vRA_LastSyncStatus lastSyncStatus,
           string pantheonConnectionString,
           string rcConnectionString
           )
        {
            // Only InvalidOperationException is caught here; any other exception propagates to the
            // caller. Once mapping has failed, no synchronization is attempted.
            try
            {
                // Build and revision are passed as 0 here rather than the lastSyncStatus values.
                // The mapping window runs from a fixed early start date up to currentTime.
                await _initializeItemTypesDataMap(rcConnectionString, pantheonConnectionString, masterSiteId, localSiteId, currentTime, 0, 0);
            }
            catch (InvalidOperationException e)
            {
                // The error entry is filed under the master site id and carries the exception's
                // source, message and stack trace as a single string.
                await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.DATA_MAPPING_FAILED_FOR_SPECIFIC_CONCEPT_ERROR, "Data mapping failed.", null, "SiteID: " + masterSiteId + "\n\n SOURCE:" + e.Source + "\n\n MESSAGE:" + e.Message + "\n\n STACKTRACE:" + e.StackTrace);
                return -1;
            }

            return await _syncItemTypes(
                masterSiteId,
                localSiteId,
                lastSynchronizationTime,
                currentTime,
                lastSyncStatus,
                pantheonConnectionString,
                rcConnectionString
                );
        }

        /// <summary>
        /// The count it returns covers only RC rows inserted, updated or deleted in the first pass;
        /// Pantheon-side writes are not added. On the first failed read or write it returns a
        /// ResponseCodes value, and pages already written before that point stay written.
        /// </summary>
        private async Task<int> _syncItemTypes(
            int masterSiteId,
            int localSiteId,
            DateTime lastSynchronizationTime,
            DateTime currentTime, 
            vRA_LastSyncStatus lastSyncStatus,
            string pantheonConnectionString,
            string rcConnectionString)
        {
            // The API calls take the encrypted form of the connection string; this one value is
            // reused for every call in the method.
            var encryptor = PantheonEncryptor.GenerateEncryptor();
            string encryptedPantheonConnectionString = encryptor.Encrypt(pantheonConnectionString);

            // A single RcItemManager handles all RC reads and writes for both passes.
            var rcItemManager = new RcItemManager();

            // Incremented only by the counts returned from RC inserts, updates and deletes.
            int totalNumberOfAffectedItemTypes = 0;

            int skip = 0;
            int take = ITEM_TYPES_BATCH_SIZE;

            // Key changes are fetched once for the whole time window and reused for every page in
            // both passes.
            var primaryKeyChanges = await apiClient.GetItemTypePrimaryKeyStringChanges(
                encryptedPantheonConnectionString,
                masterSiteId,
                lastSyncStatus.build,
                lastSyncStatus.revision,
                lastSynchronizationTime,
                currentTime);

            // includeDeleted is true, so deleted Pantheon item types are returned with the changed
            // ones.
            var pantheonItemTypesBatch = await apiClient.GetItemTypes(
                encryptedPantheonConnectionString,
                masterSiteId,
                lastSyncStatus.build,
                lastSyncStatus.revision,
                lastSynchronizationTime, 
                currentTime, 
                skip, 
                take,
                includeDeleted: true);

            // Filter out subject types that are blank in PA for some reason.
            pantheonItemTypesBatch.Types = pantheonItemTypesBatch.Types.Where(itemType => !string.IsNullOrWhiteSpace(itemType.acSetOfItem)).ToList();

            // The condition is checked on the filtered list. A page in which every row has a blank
            // code therefore ends the loop, just as an empty page does.
            while (pantheonItemTypesBatch.Types.Any())
            {
                // ToDictionary throws ArgumentException if ChangedKeys holds the same anQId twice.
                // Both dictionaries are rebuilt on each page from the same fetched data.
                Dictionary<int, CodeChanges> changedIdsDict = primaryKeyChanges.ChangedKeys.ToDictionary(
                    keyChange => keyChange.anQId,
                    keyChange => keyChange);

                Dictionary<int, bool> deletedIdsDict = primaryKeyChanges.DeletedAnQIds.ToDictionary(
                    id => id,
                    id => true);

                // Get mapping id's for the currently changed codes.
                var idList = pantheonItemTypesBatch.Types.Select(
                    itemType => itemType.anQId).ToList();

                // Add the deleted id's.
                idList.AddRange(deletedIdsDict.Keys);

                // The ids go in the third argument, which this class uses for Pantheon ids, while
                // local ids go in the second. The result pairs each mapped Pantheon id with its RC
                // id.
                var dataMap = await rcDataMappingManager.GetDataMappingForTable("tRA_SetItemType", null, idList.ToArray());

                // Get rc subjects with the local (rc) id (getting the id from the mapping big picture).
                var mappedRcItemTypes = await rcItemManager.GetItemTypesByIdsAsync(
                    rcConnectionString,
                    dataMap.Select(map => map.local_id).ToArray());

                // A null result is treated as a failed read and ends the whole sync with
                // DESTINATION_READ_FAILED.
                if (mappedRcItemTypes == null)
                {
                    return ResponseCodes.DESTINATION_READ_FAILED;
                }

                // Produces one operation per Pantheon row that needs work. The merge can also emit
                // two operations for the same row: a Pantheon update plus an RC code update.
                var dli = _mergeItemTypesPaToRc(
                   lastSynchronizationTime,
                   mappedRcItemTypes,
                   pantheonItemTypesBatch.Types,
                   deletedIdsDict,
                   changedIdsDict,
                   dataMap);

                // Operations are sorted into four lists so that each kind is written in one bulk
                // call per page.
                var paItemTypesToUpdate = new List<tHE_SetItemType_DestinationContract>();
                var rcItemTypesToUpdate = new List<tRA_SetItemType_DestinationContract>();
                var rcItemTypesToInsert = new List<tRA_SetItemType_DestinationContract>();
                var rcItemTypesToDelete = new List<tRA_SetItemType_DestinationContract>();

                foreach (var item in dli)
                {
                    switch (item.OperationType)
                    {
                        // Both ids are stamped onto the contract before it reaches RcItemManager.
                        // For an insert, RcId is 0 and PantheonId is the anQId of the Pantheon
                        // row.
                        case ProcessingOperationType.INSERT_RC:
                            item.ItemValue.RcId = item.RcId;
                            item.ItemValue.PantheonId = item.PantheonId;
                            rcItemTypesToInsert.Add(item.ItemValue);
                            break;
                        // RcId is the mapped local id, so the update targets the existing RC row.
                        case ProcessingOperationType.UPDATE_RC:
                            item.ItemValue.RcId = item.RcId;
                            item.ItemValue.PantheonId = item.PantheonId;
                            rcItemTypesToUpdate.Add(item.ItemValue);
                            break;
                        // Like the other RC operations, the contract receives both ids before it
                        // is queued.
                        case ProcessingOperationType.DELETE_RC:
                            item.ItemValue.RcId = item.RcId;
                            item.ItemValue.PantheonId = item.PantheonId;
                            rcItemTypesToDelete.Add(item.ItemValue);
                            break;
                        // ItemValue was filled by the merge with the local name, type and version,
                        // together with the Pantheon code. ReferredId carries the RC id so that
                        // errors can be traced back to the local row.
                        case ProcessingOperationType.UPDATE_PANTHEON:
                            tHE_SetItemType_DestinationContract paItemTypeToUpdate = new tHE_SetItemType_DestinationContract()
                            {
                                RcId = item.RcId,
                                PantheonId = item.PantheonId,
                                acSetOfItem = item.ItemValue.acSetOfItem,
                                ReferredId = item.RcId,
                                acName = item.ItemValue.acName,
                                system_version_uts = item.ItemValue.system_version_uts,
                                acType = item.ItemValue.acType
                            };
                            paItemTypesToUpdate.Add(paItemTypeToUpdate);
                            break;
                    }
                }

                // Writes run in a fixed order: inserts, then updates, then deletes. A negative
                // count from any of them stops the sync at that point.
                if (rcItemTypesToInsert.Any())
                {
                    var insertedCount = await rcItemManager.InsertItemTypesAsync(rcConnectionString, localSiteId, currentTime, rcItemTypesToInsert);
                    if (insertedCount < 0)
                    {
                        return ResponseCodes.INSERT_FAILED;
                    }

                    totalNumberOfAffectedItemTypes += insertedCount;
                }

                if (rcItemTypesToUpdate.Any())
                {
                    var updatedCount = await rcItemManager.UpdateItemTypesAsync(rcConnectionString, localSiteId, currentTime, rcItemTypesToUpdate);
                    if (updatedCount < 0)
                    {
                        return ResponseCodes.UPDATE_FAILED;
                    }

                    totalNumberOfAffectedItemTypes += updatedCount;
                }

                // A failed delete is reported with the UPDATE_FAILED code.
                if (rcItemTypesToDelete.Any())
                {
                    var deletedCount = await rcItemManager.DeleteItemTypesAsync(rcConnectionString, localSiteId, currentTime, rcItemTypesToDelete);

                    if (deletedCount < 0)
                    {
                        return ResponseCodes.UPDATE_FAILED;
                    }

                    totalNumberOfAffectedItemTypes += deletedCount;
                }

                // The insert list passed is empty, so this pass only updates existing Pantheon
                // rows and never inserts any.
                if (paItemTypesToUpdate.Any())
                {
                    // try updating values on the pantheon side, the map is already taken care of.
                    DataTransferResponse response = await apiClient.TransferRcItemTypes(
                        encryptedPantheonConnectionString,
                        masterSiteId,
                        lastSyncStatus.build,
                        lastSyncStatus.revision,
                        new List<tHE_SetItemType_DestinationContract>(),
                        paItemTypesToUpdate);

                    // Each error entry becomes one log row, with error.Key as referred_id; the
                    // sync continues to the next page regardless.
                    if (response.HasAnyErrors)
                    {
                        var errList = response.Errors.Select(
                            error => new tRA_SyncErrorData
                            {
                                created = currentTime,
                                data = string.Join(",", error.Value.ErrorMessages),
                                message = "Error transferring item types.",
                                referred_id = error.Key,
                                site_id = masterSiteId,
                                type = ErrorDataType.RC_INSTANCE_USER_STATUS_ERROR.ToString(),
                            });

                        await _rcMasterRepository.InsertMultipleSyncErrorDataLog(errList);
                    }
                }

                // fetch the next page
                skip += take;
                // Advances by the page size. Rows removed by the blank-code filter still count
                // toward skip, because the offset applies to the unfiltered source.
                pantheonItemTypesBatch = await apiClient.GetItemTypes(
                    encryptedPantheonConnectionString,
                    masterSiteId,
                    lastSyncStatus.build,
                    lastSyncStatus.revision,
                    lastSynchronizationTime, 
                    currentTime, 
                    skip, 
                    take,
                    includeDeleted: true);

                // Filter out subject types that are blank in PA for some reason.
                pantheonItemTypesBatch.Types = pantheonItemTypesBatch.Types.Where(itemType => !string.IsNullOrWhiteSpace(itemType.acSetOfItem)).ToList();
            }

            // The second pass walks RC rows changed in the same window, starting again at offset 0
            // and using the same page size.
            skip = 0;
            IEnumerable<tRA_SetItemType> rcItemTypesBatch = await rcItemManager.GetItemTypesAsync(
                rcConnectionString,
                localSiteId,
                skip,
                take,
                lastSynchronizationTime,
                currentTime);

            // Itterate through all the subject types for consumption
            while (rcItemTypesBatch.Any())
            {
                Dictionary<int, CodeChanges> changedIdsDict = primaryKeyChanges.ChangedKeys.ToDictionary(
                    keyChange => keyChange.anQId,
                    keyChange => keyChange);

                Dictionary<int, bool> deletedIdsDict = primaryKeyChanges.DeletedAnQIds.ToDictionary(
                    id => id,
                    id => true);

                // Get primary keys for the current item types that were changed, we need to find their mapped pantheon id's
                int[] recentlyChangedItemTypeIds = rcItemTypesBatch.Select(s => s.setItemType_id).ToArray();
                // Local ids go in the second argument here, so the returned mappings give the
                // Pantheon id for each RC row on this page that is already mapped.
                var dataMap = await rcDataMappingManager.GetDataMappingForTable("tRA_SetItemType", recentlyChangedItemTypeIds, null);

                // Get the pantheon (foreign) id numbers.
                var pantheonCodeIds = dataMap.Select(map => map.pantheon_id).ToArray();

                // Fetch the foreign db's subject records
                var mappedPantheonItemTypes = await apiClient.GetItemTypesByIds(
                    encryptedPantheonConnectionString,
                    masterSiteId,
                    lastSyncStatus.build,
                    lastSyncStatus.revision,
                    pantheonCodeIds);

                // A null result from the API is treated as a failed read, as in the first pass.
                if (mappedPantheonItemTypes == null)
                {
                    return ResponseCodes.DESTINATION_READ_FAILED;
                }

                // Merge by creating operations to be performed on the foreign db.
                var mergedItemTypes = _mergeItemTypesRcToPa(
                   lastSynchronizationTime,
                   rcItemTypesBatch,
                   mappedPantheonItemTypes,
                   dataMap);

                // Only Pantheon inserts and updates can come out of the RC-to-Pantheon merge, so
                // only two lists are needed.
                var paItemTypesToUpdate = new List<tHE_SetItemType_DestinationContract>();
                var paTypesToInsert = new List<tHE_SetItemType_DestinationContract>();

                // Operations other than INSERT_PANTHEON and UPDATE_PANTHEON fall through the
                // switch without any effect.
                foreach (var concept in mergedItemTypes)
                {
                    switch (concept.OperationType)
                    {
                        // A new Pantheon row starts with PantheonId 0. ReferredId carries the RC
                        // id so that the transfer can report errors against the local row.
                        case ProcessingOperationType.INSERT_PANTHEON:

                            tHE_SetItemType_DestinationContract paTypeToInsert = new tHE_SetItemType_DestinationContract()
                            {
                                PantheonId = concept.PantheonId,
                                RcId = concept.RcId,
                                acSetOfItem = concept.ItemValue.acSetOfItem,
                                ReferredId = concept.RcId,
                                acName = concept.ItemValue.acName,
                                system_version_uts = concept.ItemValue.system_version_uts,
                                acType = concept.ItemValue.acType
                            };
                            paTypesToInsert.Add(paTypeToInsert);
                            break;
                        // For updates, the merge keeps the Pantheon code and anQId but takes the
                        // name, type and version from RC.
                        case ProcessingOperationType.UPDATE_PANTHEON:

                            tHE_SetItemType_DestinationContract itemTypeToUpdate = new tHE_SetItemType_DestinationContract()
                            {
                                PantheonId = concept.PantheonId,
                                RcId = concept.RcId,
                                acSetOfItem = concept.ItemValue.acSetOfItem,
                                ReferredId = concept.RcId,
                                acName = concept.ItemValue.acName,
                                system_version_uts = concept.ItemValue.system_version_uts,
                                acType = concept.ItemValue.acType
                            };

                            paItemTypesToUpdate.Add(itemTypeToUpdate);
                            break;
                    }
                }

                // handle updates on the foreign db (api)
                if (paTypesToInsert.Any() || paItemTypesToUpdate.Any())
                {
                    // Inserts and updates go to Pantheon in a single call per page.
                    DataTransferResponse response = await apiClient.TransferRcItemTypes(
                        encryptedPantheonConnectionString,
                        masterSiteId,
                        lastSyncStatus.build,
                        lastSyncStatus.revision,
                        paTypesToInsert,
                        paItemTypesToUpdate);



                    // InsertedRowIdCodes is only read when the response reports no errors. A page
                    // with any errors therefore records no new mappings.
                    if (response.HasAnyErrors)
                    {
                        var errList = response.Errors.Select(
                            error => new tRA_SyncErrorData
                            {
                                created = currentTime,
                                data = string.Join(",", error.Value.ErrorMessages),
                                message = "Error transferring item types.",
                                referred_id = error.Key,
                                site_id = masterSiteId,
                                type = ErrorDataType.RC_INSTANCE_USER_STATUS_ERROR.ToString(),
                            });

                        await _rcMasterRepository.InsertMultipleSyncErrorDataLog(errList);
                    }
                    else if (response.InsertedRowIdCodes.Any())
                    {
                        // Collects one mapping per inserted Pantheon row, all written in a single
                        // call.
                        var mapList = new List<tRA_SyncDataMapping>();

                        foreach (var rowIdCode in response.InsertedRowIdCodes)
                        {
                            // First compares acSetOfItem exactly, without trimming. It throws
                            // InvalidOperationException if no operation matches the returned code,
                            // and process does not catch that exception here. If two operations
                            // share a code, the earlier one supplies the RcId.
                            var concept = mergedItemTypes.First(s => s.ItemValue.acSetOfItem == rowIdCode.Code);

                            mapList.Add(new tRA_SyncDataMapping
                            {
                                local_id = concept.RcId,
                                pantheon_id = rowIdCode.Id,
                                table_name = "tRA_SetItemType"
                            });
                        }

                        // With these mappings stored, a later run finds the rows already mapped
                        // and updates them instead of inserting them again on the Pantheon side.
                        await rcDataMappingManager.InsertDataMapping(mapList);
                    }

                }

                // fetch the next batch of local ids
                skip += take;
                // Next RC page. Offsets advance by the page size until an empty page is returned.
                rcItemTypesBatch = await rcItemManager.GetItemTypesAsync(
                    rcConnectionString,
                    localSiteId,
                    skip,
                    take,
                    lastSynchronizationTime,
                    currentTime);
            }

            // Only first-pass RC writes make up this total.
            return totalNumberOfAffectedItemTypes;
        }

        /// <summary>
        /// Matches each Pantheon row to an RC row through the mapping and decides the direction by
        /// comparing system_version_uts. The larger value wins, and equal values produce no
        /// operation.
        /// </summary>
        private IEnumerable<DataProcessingItem<tRA_SetItemType_DestinationContract>> _mergeItemTypesPaToRc(
            DateTime synchronizationIntervalStartTime,
            IEnumerable<tRA_SetItemType> rcItemTypes,
            IEnumerable<tRA_SetItemType_DestinationContract> pantheonItemTypes,
            Dictionary<int, bool> deletedPantheonItemTypes,
            Dictionary<int, CodeChanges> pkChanges,
            IEnumerable<tRA_SyncDataMapping> dataMap)
        {

            // foreign = local
            var foreignToLocalDataMap = dataMap.ToDictionary(
                m => m.pantheon_id,
                m => m.local_id);

            // dictionary with ids as keys
            var rcItemTypesDict = rcItemTypes.ToDictionary(
                s => s.setItemType_id,
                s => s);

            // Operations are appended in the order the Pantheon rows are visited.
            var synchronizationOperations = new List<DataProcessingItem<tRA_SetItemType_DestinationContract>>();

            // matching subject types are ones that match based on the mapping
            foreach (var paItemType in pantheonItemTypes)
            {
                // A localId of 0 marks a Pantheon row with no mapping. For example, anQId 42
                // mapped to local_id 7 gives localId 7, while an unmapped anQId 43 gives 0.
                var localId = foreignToLocalDataMap.ContainsKey(paItemType.anQId) ? foreignToLocalDataMap[paItemType.anQId] : 0;

                // mapped, but the local item type is gone: skip it, inserting it again would map the foreign id twice
                if (localId != 0 && !rcItemTypesDict.ContainsKey(localId))
                {
                    // This row produces no operation, so it is neither inserted nor updated.
                    continue;
                }

                // Reaching this point means localId is either 0 or present in the dictionary, so
                // the indexer cannot throw.
                tRA_SetItemType local = (localId == 0 ? null : rcItemTypesDict[localId]);

                // if there is no matching local id, it is a new one
                if (local == null)
                {
                    // there is a corresponding foreign db value, but it is not mapped in the big picture
                    synchronizationOperations.Add(new DataProcessingItem<tRA_SetItemType_DestinationContract>
                    {
                        OperationType = ProcessingOperationType.INSERT_RC,
                        RcId = 0,
                        PantheonId = paItemType.anQId,
                        ItemValue = paItemType
                    });

                    continue;
                }

                // if something changed
                if (local.system_version_uts != paItemType.system_version_uts)
                {
                    // If the foreign was changed more recently than the local
                    if (paItemType.system_version_uts > local.system_version_uts)
                    {
                        //update the local value 
                        synchronizationOperations.Add(new DataProcessingItem<tRA_SetItemType_DestinationContract>
                        {
                            OperationType = ProcessingOperationType.UPDATE_RC,
                            RcId = localId,
                            PantheonId = paItemType.anQId,
                            ItemValue = paItemType
                        });

                        continue;
                    }
                    else
                    {
                        // The local value is the more recent one > update the foreign db
                        synchronizationOperations.Add(new DataProcessingItem<tRA_SetItemType_DestinationContract>
                        {
                            OperationType = ProcessingOperationType.UPDATE_PANTHEON,
                            RcId = localId,
                            PantheonId = paItemType.anQId,
                            ItemValue = new tRA_SetItemType_DestinationContract
                            {
                                system_version_uts = local.system_version_uts,
                                acSetOfItem = paItemType.acSetOfItem,
                                acName = local.acName,
                                acType = local.acType,
                                PantheonId = paItemType.anQId,
                                RcId = localId,
                                anQId = paItemType.anQId
                            }
                        });

                        // Update the local item type code in case it was changed on the foreign side.
                        if (pkChanges.ContainsKey(paItemType.anQId) && paItemType.acSetOfItem.TrimEnd() != local.acSetOfItem.TrimEnd())
                        {
                            // Example: Pantheon has version 90 and code "B", while RC has version
                            // 100 and code "A". This gives an UPDATE_PANTHEON and, if anQId
                            // appears in the key changes, an extra UPDATE_RC that copies "B" into
                            // RC while keeping the RC name, type and version 100.
                            synchronizationOperations.Add
                                (new DataProcessingItem<tRA_SetItemType_DestinationContract>
                                {
                                    OperationType = ProcessingOperationType.UPDATE_RC,
                                    RcId = localId,
                                    PantheonId = paItemType.anQId,
                                    ItemValue = new tRA_SetItemType_DestinationContract
                                    {
                                        system_version_uts = local.system_version_uts,
                                        acSetOfItem = paItemType.acSetOfItem,
                                        acName = local.acName,
                                        anQId = paItemType.anQId,
                                        RcId = localId,
                                        PantheonId = paItemType.anQId,
                                        acType = local.acType
                                    }
                                });
                        }
                    }
                }
            }

            // The list may hold two operations for one row, as described above.
            return synchronizationOperations;
        }

        /// <summary>
        /// Mirror of the Pantheon-to-RC merge, working from RC rows. It only inserts into or
        /// updates Pantheon; rows where Pantheon is newer or the versions are equal produce nothing
        /// here.
        /// </summary>
        private IEnumerable<DataProcessingItem<tRA_SetItemType_DestinationContract>> _mergeItemTypesRcToPa(
            DateTime synchronizationIntervalStartTime,
            IEnumerable<tRA_SetItemType> rcItemTypes,
            IEnumerable<tRA_SetItemType_DestinationContract> pantheonItemTypes,
            IEnumerable<tRA_SyncDataMapping> dataMap)
        {
            // ToDictionary throws ArgumentException if the mapping holds the same local_id twice.
            var localToForeignDataMap = dataMap.ToDictionary(
                m => m.local_id,
                m => m.pantheon_id);

            // Keyed by anQId. Duplicate anQIds in the API result would throw ArgumentException.
            var pantheonItemTypesDict = pantheonItemTypes.ToDictionary(
                s => s.anQId,
                s => s);

            var synchronizationOperations = new List<DataProcessingItem<tRA_SetItemType_DestinationContract>>();

            // matching subject types are ones that match based on the mapping
            foreach (var rcItemType in rcItemTypes)
            {
                // A foreignId of 0 means the RC row has no mapping and will be inserted on the
                // Pantheon side.
                var foreignId = localToForeignDataMap.ContainsKey(rcItemType.setItemType_id) ? localToForeignDataMap[rcItemType.setItemType_id] : 0;

                // mapped, but the foreign item type is gone: skip it, inserting it again would map the local id twice
                if (foreignId != 0 && !pantheonItemTypesDict.ContainsKey(foreignId))
                {
                    // This RC row produces no operation.
                    continue;
                }

                // Reaching this point means foreignId is either 0 or a key of the dictionary, so
                // the lookup is safe.
                tRA_SetItemType_DestinationContract pa = (foreignId == 0 ? null : pantheonItemTypesDict[foreignId]);

                // if there is no matching pa id, it is a new one
                if (pa == null)
                {
                    // The new Pantheon row takes everything from RC, with anQId and PantheonId set
                    // to 0 until the transfer returns a real id.
                    synchronizationOperations.Add(new DataProcessingItem<tRA_SetItemType_DestinationContract>
                    {
                        OperationType = ProcessingOperationType.INSERT_PANTHEON,
                        RcId = rcItemType.setItemType_id,
                        PantheonId = 0,
                        ItemValue = new tRA_SetItemType_DestinationContract
                        {
                            system_version_uts = rcItemType.system_version_uts,
                            acSetOfItem = rcItemType.acSetOfItem,
                            acName = rcItemType.acName,
                            acType = rcItemType.acType,
                            PantheonId = 0,
                            RcId = rcItemType.setItemType_id,
                            anQId = 0
                        }
                    });
                    continue;
                }

                // if something changed
                if (rcItemType.system_version_uts != pa.system_version_uts)
                {
                    // If the local was changed more recently than the foreign
                    if (rcItemType.system_version_uts > pa.system_version_uts)
                    {
                        // Example: RC has version 130 and Pantheon has version 120. The update
                        // sends the RC name, type and version 130 but keeps Pantheon's code and
                        // anQId. If RC had version 110, nothing would be added.
                        synchronizationOperations.Add(new DataProcessingItem<tRA_SetItemType_DestinationContract>
                        {
                            OperationType = ProcessingOperationType.UPDATE_PANTHEON,
                            RcId = rcItemType.setItemType_id,
                            PantheonId = foreignId,
                            ItemValue = new tRA_SetItemType_DestinationContract
                            {
                                system_version_uts = rcItemType.system_version_uts,
                                anQId = pa.anQId,
                                acSetOfItem = pa.acSetOfItem,
                                acName = rcItemType.acName,
                                acType = rcItemType.acType,
                                RcId = rcItemType.setItemType_id,
                                PantheonId = foreignId
                            }
                        });
                    }
                }
            }

            return synchronizationOperations;
        }

        /// <summary>
        /// Pairs RC rows that have no mapping with Pantheon rows that have the same trimmed code.
        /// It throws InvalidOperationException if a matched Pantheon id is already mapped.
        /// </summary>
        private async Task _initializeItemTypesDataMap(string rcConnectionString, string pantheonConnectionString, int masterSiteId, int localSiteId, DateTime to, int build, int revision)
        {
            // Fixed early start date, so every unmapped RC row up to the given time is considered.
            DateTime from = new DateTime(1990, 1, 1);
            // A separate repository is built from the connection string and site ids instead of
            // using the injected one.
            var dataMapRepository = new RcDataMappingRepository(rcConnectionString, localSiteId, masterSiteId);

            // Get codes from the local sync concept, which have not been mapped.
            var unmappedRcData = await dataMapRepository.GetUnmappedConceptRowIdCodes(
                Concepts.ItemTypes,
                from,
                to);

            // Unpack the codes for consumption
            var unMappedRcCodes = unmappedRcData.Select(ud => ud.Code).ToList();
            // Mappings collect across all batches and are inserted once at the end, so a collision
            // in any batch throws before anything is written.
            var mappingToInsert = new List<tRA_SyncDataMapping>();

            var encryptor = PantheonEncryptor.GenerateEncryptor();
            string encryptedPantheonConnectionString = encryptor.Encrypt(pantheonConnectionString);

            // send codes to the pa side and cache the results
            var response = unMappedRcCodes.Batch(CODE_ID_MAP_BATCH_SIZE);
            // Each batch holds at most CODE_ID_MAP_BATCH_SIZE codes. The Pantheon results are
            // keyed by trimmed code, and two results with the same trimmed code would throw
            // ArgumentException.
            foreach (IEnumerable<string> batch in response)
            {
                // Query pa side for the codes
                var unmappedPaData = await apiClient.GetItemTypesMapByCodes(encryptedPantheonConnectionString, masterSiteId, build, revision, batch);

                // Get pa ids and codes
                var unmappedPaDataDict = unmappedPaData.ToDictionary(
                    up => up.Code.TrimEnd(),
                    up => up.Id);

                // Get the codes placed as values in a dictionary (pa ids)
                var unMappedPaCodeIds = unmappedPaDataDict.Values.ToArray();

                // Check if there is already a mapping for the pa id(s), if there is assume a key colision > something wrong
                if (unMappedPaCodeIds.Any())
                {
                    // Looks for existing mappings of the returned Pantheon ids, passed in the
                    // third argument as elsewhere in this class.
                    var alreadyMapped = await dataMapRepository.GetDataMappingForTable("tRA_SetItemType", null, unMappedPaCodeIds);

                    // Any hit means a Pantheon id is already paired with another local row.
                    // Pairing it again would give one Pantheon id two local rows.
                    if (alreadyMapped.Any())
                    {
                        // process catches this exception, logs it and returns -1.
                        throw new InvalidOperationException("Error: Possible key colision while mapping subjects.");
                    }
                }

                // get ids from pa table mandated by codes
                foreach (var concept in unmappedRcData)
                {
                    // Trimmed so that a padded code such as "AB  " matches the Pantheon key "AB".
                    var trimmedCode = concept.Code.TrimEnd();

                    // Every batch rescans all unmapped RC rows, so each row is matched in the
                    // batch whose results contain its code. Rows whose code Pantheon did not
                    // return stay unmapped.
                    if (unmappedPaDataDict.ContainsKey(trimmedCode))
                    {
                        mappingToInsert.Add(new tRA_SyncDataMapping
                        {
                            local_id = concept.Id,
                            pantheon_id = unmappedPaDataDict[trimmedCode],
                            table_name = PantheonApi.Common.SynchronizationConcepts.ItemTypes.TableName
                        });
                    }
                }
            }

            // Nothing is written when no codes matched.
            if (mappingToInsert.Any())
            {
                await dataMapRepository.InsertDataMapping(mappingToInsert);
            }
        }
    }
}
