/*
 * Synchronizes item categories in both directions between an RC database and Pantheon, reached
 * through RcApiClient. A tRA_SyncDataMapping table pairs each RC product_category_id with a
 * Pantheon anQId. process first pairs still-unmapped RC categories with Pantheon categories that
 * carry the same trimmed, lower-cased code, then runs two paged passes: Pantheon rows changed in
 * the sync window are merged into RC, and afterwards RC rows changed in the window are merged into
 * Pantheon. In each pass a merge method compares system_version_uts on mapped pairs and tags each
 * row with a ProcessingOperationType, which the caller sorts into insert, update and delete
 * batches. Failures are written to the sync error log or returned as ResponseCodes values;
 * otherwise the result is the number of RC rows written.
 */
namespace PantheonApi.Managers.RC.Processors
{
    using MoreLinq;
    using PantheonApi.Common;
    using static PantheonApi.Common.SynchronizationConcepts;
    using PantheonApi.Contracts.DataContracts.Pantheon;
    using PantheonApi.Data.DbModels.RC;
    using PantheonApi.Data.DbModels.RC.Master;
    using PantheonApi.Data.Repositories.RcRepositories;
    using PantheonApi.Data.Repositories.RcRepositories.Master;
    using PantheonApi.RaClientServices;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using DataContracts = PantheonApi.Contracts.DataContracts.RC;

    /// <summary>
    /// Holds no per-run state: every sync parameter arrives through process, and the fields only
    /// carry the injected repositories, the API client and the batch size used when codes are
    /// paired.
    /// </summary>
    public class ItemCategoryProcessor
    {
        /// <summary>
        /// Number of codes sent to Pantheon per lookup while building the initial code-to-id map;
        /// with a value of 100, 250 unmapped RC codes go out as three requests of 100, 100 and 50.
        /// </summary>
        private readonly int CODE_ID_MAP_BATCH_SIZE;
        private RcMasterRepository _rcMasterRepository;
        private RcApiClient apiClient;
        private RcDataMappingRepository rcDataMappingManager;
        private static readonly int ITEM_CATEGORIES_BATCH_SIZE = 500;
        /// <summary>
        /// Page size for both sync passes; each page query advances skip by this amount, so pages
        /// are read at skip 0, 500, 1000 and so on until a page comes back empty.
        /// </summary>
        private static readonly int ITEM_CATEGORIES_LOAD_BATCH_SIZE = 500;

        /// <summary>
        /// Only stores its arguments. The mapping repository given here is used by the sync passes,
        /// while the initial mapping step builds its own repository from the connection string and
        /// site ids.
        /// </summary>
        public ItemCategoryProcessor(RcMasterRepository rcMasterRepository, RcApiClient apiClient, RcDataMappingRepository rcDataMappingManager, int CODE_ID_MAP_BATCH_SIZE)
        {
            this._rcMasterRepository = rcMasterRepository;
            this.apiClient = apiClient;
            this.rcDataMappingManager = rcDataMappingManager;
            this.CODE_ID_MAP_BATCH_SIZE = CODE_ID_MAP_BATCH_SIZE;
        }

        /// <summary>
        /// Returns -1 when the initial code mapping raised an InvalidOperationException, after
        /// logging it. Returns a ResponseCodes value when a read or write in the sync fails, and
        /// otherwise the number of RC category rows inserted, updated or deleted. Mapping must run
        /// first so that RC and Pantheon rows already sharing a code are paired; left unmapped,
        /// each would be treated by the merges as new and inserted on the other side.
        /// </summary>
        public async Task<int> process(
            int masterSiteId,
            int localSiteId,
            DateTime lastSynchronizationTime,
            DateTime currentTime,
            vRA_LastSyncStatus lastSyncStatus,
            string pantheonConnectionString,
            string rcConnectionString)
        {
            // The mapping step receives build and revision as 0, and its window runs from a fixed
            // early date to currentTime, independent of lastSynchronizationTime.
            try
            {
                await _initializeItemCategoriesDataMap(
                    rcConnectionString,
                    pantheonConnectionString,
                    masterSiteId,
                    localSiteId,
                    currentTime,
                    0,
                    0);
            }
            catch(InvalidOperationException invalidOperationEx)
            {
                // The collision raised by the mapping step is logged against the master site
                // together with its source, message and stack trace. Only
                // InvalidOperationException is caught here, so any other exception propagates to
                // the caller.
                await this._rcMasterRepository.InsertSyncErrorDataLog(
                    masterSiteId,
                    ErrorDataType.Categories,
                    "Data mapping failed.",
                    null,
                    $"SiteID: {masterSiteId}\n\n"
                    + $" SOURCE:{invalidOperationEx.Source}\n\n"
                    + $" MESSAGE:{invalidOperationEx.Message}\n\n"
                    + $" STACKTRACE:{invalidOperationEx.StackTrace}");
                // Both sync passes are skipped entirely after a mapping failure.
                return -1;
            }

            return await this._syncItemCategories(
                  masterSiteId,
                  localSiteId,
                  lastSynchronizationTime,
                  currentTime,
                  lastSyncStatus,
                  pantheonConnectionString,
                  rcConnectionString);
        }

        /// <summary>
        /// Runs the Pantheon-to-RC pass to completion before starting the RC-to-Pantheon pass. A
        /// null read or a negative count from an RC write returns at once with the matching
        /// response code, and batches written before that point stay written. Pantheon transfer
        /// errors are only logged, and paging continues.
        /// </summary>
        private async Task<int> _syncItemCategories(
            int masterSiteId,
            int localSiteId,
            DateTime lastSynchronizationTime,
            DateTime currentTime,
            vRA_LastSyncStatus lastSyncStatus,
            string pantheonConnectionString,
            string rcConnectionString)
        {

            // The Pantheon connection string reaches the API only in encrypted form, and one
            // encrypted string is reused for every call in both passes.
            Encryption.PantheonEncryptor pantheonEncryptor = Encryption.PantheonEncryptor.GenerateEncryptor();
            string encryptedPantheonConnectionString = pantheonEncryptor.Encrypt(pantheonConnectionString);

            RcItemManager rcItemManager = new RcItemManager();
            int totalNumberOfAffectedCategories = 0;

            // take stays at the load batch size for the whole pass, and skip grows by take after
            // each page.
            int skip = 0;
            int take = ITEM_CATEGORIES_LOAD_BATCH_SIZE;

            // Key changes and deletions for the whole window are fetched once, before paging, and
            // reused on every page of the first pass.
            DataContracts.PrimaryKeyStringChangesData primaryKeyChanges = await this.apiClient.GetItemCategoryPrimaryKeyStringChanges(
                encryptedPantheonConnectionString,
                masterSiteId,
                lastSyncStatus.build,
                lastSyncStatus.revision,
                lastSynchronizationTime,
                currentTime);

            // Requests the first page of Pantheon categories for the window from
            // lastSynchronizationTime to currentTime. This call passes true as its last argument,
            // whereas the later page requests pass false.
            DataContracts.tRA_CategoriesWithDeletes_DestinationContract pantheonCategoriesBatch = await this.apiClient.GetItemCategories(
                   encryptedPantheonConnectionString,
                   masterSiteId,
                   lastSyncStatus.build,
                   lastSyncStatus.revision,
                   lastSynchronizationTime,
                   currentTime,
                   skip,
                   take,
                   true);

            // Categories whose code is null, empty or whitespace are dropped before merging.
            // Because the loop tests the filtered list, a page whose rows all lack a code ends
            // this pass just as an empty page does.
            pantheonCategoriesBatch.Categories = pantheonCategoriesBatch.Categories.Where(category => !string.IsNullOrWhiteSpace(category.code)).ToList();
            
            // Each iteration handles one page: mapping lookup, RC read, merge, RC insert, update
            // and delete, and finally the Pantheon update.
            while (pantheonCategoriesBatch.Categories.Any())
            {
                // Both dictionaries are rebuilt from the same primaryKeyChanges on every page.
                // ToDictionary throws ArgumentException if an anQId appears twice in ChangedKeys
                // or in DeletedAnQIds.
                Dictionary<int, DataContracts.CodeChanges> changedIdsDict = primaryKeyChanges.ChangedKeys.ToDictionary(
                    keyChange => keyChange.anQId,
                    keyChange => keyChange);

                Dictionary<int, Boolean> deletedIdsDict = primaryKeyChanges.DeletedAnQIds.ToDictionary(
                    id => id,
                    id => true);

                // The ids of deleted Pantheon categories are added to every page's lookup, so
                // their mappings, and through those their RC rows, load alongside the changed
                // rows.
                List<int> pantheonCategoryIdsToLoad = pantheonCategoriesBatch.Categories.Select(paCategory => paCategory.anQId).ToList();
                pantheonCategoryIdsToLoad.AddRange(deletedIdsDict.Keys);

                // Mapping rows are fetched by Pantheon id, with a null local-id argument; each
                // mapping's local_id is the RC product_category_id to read next.
                IEnumerable<tRA_SyncDataMapping> dataMap = await this.rcDataMappingManager.GetDataMappingForTable(
                    "tRA_SetItemCateg",
                    null,
                    pantheonCategoryIdsToLoad.ToArray());

                int[] rcIdsToGet = dataMap.Select(map => map.local_id).ToArray();

                IEnumerable<tRA_SetItemCateg> rcCategories = await rcItemManager.GetItemCategoriesByIdsAsync(
                    rcConnectionString,
                    rcIdsToGet);

                // A null result, as distinct from an empty one, means the RC read failed, and the
                // whole sync stops with DESTINATION_READ_FAILED.
                if (rcCategories == null)
                {
                    return ResponseCodes.DESTINATION_READ_FAILED;
                }
                
                // A category whose mapping points to an RC id that was not returned is skipped by
                // the merge and yields no operation on this page.
                IEnumerable<DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract>> mergedCategories = this._mergeItemCategoriesPaToRc(
                    lastSynchronizationTime,
                    rcCategories,
                    pantheonCategoriesBatch.Categories,
                    deletedIdsDict,
                    changedIdsDict,
                    dataMap);
                
                List<DataContracts.tHE_SetItemCateg_DestinationContract> paCategoriesToUpdate = 
                    new List<DataContracts.tHE_SetItemCateg_DestinationContract>();
                List<DataContracts.tRA_SetItemCateg_DestinationContract> rcCategoriesToUpdate = 
                    new List<DataContracts.tRA_SetItemCateg_DestinationContract>();
                List<DataContracts.tRA_SetItemCateg_DestinationContract> rcCategoriesToInsert = 
                    new List<DataContracts.tRA_SetItemCateg_DestinationContract>();
                List<DataContracts.tRA_SetItemCateg_DestinationContract> rcCategoriesToDelete = 
                    new List<DataContracts.tRA_SetItemCateg_DestinationContract>();

                // Each merged item lands in one list according to its OperationType.
                foreach (DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract> dataProcessingItem in mergedCategories)
                {
                    switch (dataProcessingItem.OperationType)
                    {
                        case ProcessingOperationType.INSERT_RC:
                            // The ids are copied onto the contract because the RC write methods
                            // receive only contract lists; for inserts RcId is 0. For UPDATE_RC
                            // the contract may be the Pantheon batch object itself, so that object
                            // is changed too.
                            dataProcessingItem.ItemValue.RcId = dataProcessingItem.RcId;
                            dataProcessingItem.ItemValue.PantheonId = dataProcessingItem.PantheonId;
                            rcCategoriesToInsert.Add(dataProcessingItem.ItemValue);
                            break;

                        case ProcessingOperationType.UPDATE_RC:
                            dataProcessingItem.ItemValue.RcId = dataProcessingItem.RcId;
                            dataProcessingItem.ItemValue.PantheonId = dataProcessingItem.PantheonId;
                            rcCategoriesToUpdate.Add(dataProcessingItem.ItemValue);
                            break;

                        case ProcessingOperationType.DELETE_RC:
                            dataProcessingItem.ItemValue.RcId = dataProcessingItem.RcId;
                            dataProcessingItem.ItemValue.PantheonId = dataProcessingItem.PantheonId;
                            rcCategoriesToDelete.Add(dataProcessingItem.ItemValue);
                            break;

                        // A Pantheon update is built as a tHE contract. It carries the RC name,
                        // the Pantheon code and the RC version that the merge chose, and its
                        // ReferredId is set to the RC id.
                        case ProcessingOperationType.UPDATE_PANTHEON:
                            DataContracts.tHE_SetItemCateg_DestinationContract pantheonCategoryForUpdate =
                                new DataContracts.tHE_SetItemCateg_DestinationContract
                                {
                                    RcId = dataProcessingItem.RcId,
                                    PantheonId = dataProcessingItem.PantheonId,
                                    ReferredId = dataProcessingItem.RcId,
                                    acName = dataProcessingItem.ItemValue.acName,
                                    code = dataProcessingItem.ItemValue.code,
                                    system_version_uts = dataProcessingItem.ItemValue.system_version_uts
                                };
                            paCategoriesToUpdate.Add(pantheonCategoryForUpdate);
                            break;
                    }
                }

                // RC writes run in the order insert, update, delete, each only when its list is
                // non-empty. A negative count from any of them ends the sync with INSERT_FAILED or
                // UPDATE_FAILED.
                if (rcCategoriesToInsert.Any())
                {
                    int numberOfInsertedCategory = await rcItemManager.InsertItemCategories(
                         rcConnectionString,
                         localSiteId,
                         currentTime,
                         rcCategoriesToInsert);

                    if (numberOfInsertedCategory < 0)
                    {
                        return ResponseCodes.INSERT_FAILED;
                    }

                    totalNumberOfAffectedCategories += numberOfInsertedCategory;
                }

                if (rcCategoriesToUpdate.Any())
                {
                    int numberOfUpdatedCategories = await rcItemManager.UpdateItemCategoriesAsync(
                        rcConnectionString,
                        localSiteId,
                        currentTime,
                        rcCategoriesToUpdate);

                    if (numberOfUpdatedCategories < 0)
                    {
                        return ResponseCodes.UPDATE_FAILED;
                    }

                    totalNumberOfAffectedCategories += numberOfUpdatedCategories;
                }

                // A deletion failure is reported as UPDATE_FAILED, the same code used for update
                // failures.
                if (rcCategoriesToDelete.Any())
                {
                    int numberOfDeletedCategories = await rcItemManager.DeleteItemCategoriesAsync(
                        rcConnectionString,
                        localSiteId,
                        currentTime,
                        rcCategoriesToDelete);

                    if (numberOfDeletedCategories < 0)
                    {
                        return ResponseCodes.UPDATE_FAILED;
                    }

                    totalNumberOfAffectedCategories += numberOfDeletedCategories;
                }

                // Pantheon receives only updates in this pass, so the transfer is sent an empty
                // insert list.
                if (paCategoriesToUpdate.Any())
                {
                    DataTransferResponse paUpdateResult = await apiClient.TransferItemCategories(
                        encryptedPantheonConnectionString,
                        masterSiteId,
                        lastSyncStatus.build,
                        lastSyncStatus.revision,
                        new List<DataContracts.tHE_SetItemCateg_DestinationContract>(),
                        paCategoriesToUpdate);

                    // One error log row is written per entry in Errors, carrying the entry's key
                    // and its messages joined with commas. The pass then moves on to the next
                    // page.
                    if (paUpdateResult.HasAnyErrors)
                    {
                        IEnumerable<tRA_SyncErrorData> errorList = paUpdateResult.Errors.Select(error => new tRA_SyncErrorData
                        {
                            created = currentTime,
                            data = string.Join(",", error.Value.ErrorMessages),
                            message = "Error transferring item categories.",
                            referred_id = error.Key,
                            site_id = masterSiteId,
                            type = ErrorDataType.Categories.ToString()
                        });

                        await this._rcMasterRepository.InsertMultipleSyncErrorDataLog(errorList);
                    }
                }
                
                // skip grows by the full page size even though blank-coded rows were removed, so
                // the next request starts after the whole raw page.
                skip += take;
                
                pantheonCategoriesBatch = await this.apiClient.GetItemCategories(
                                                encryptedPantheonConnectionString,
                                                masterSiteId,
                                                lastSyncStatus.build,
                                                lastSyncStatus.revision,
                                                lastSynchronizationTime,
                                                currentTime,
                                                skip,
                                                take,
                                                false);

                pantheonCategoriesBatch.Categories = pantheonCategoriesBatch.Categories.Where(category => !string.IsNullOrWhiteSpace(category.code)).ToList();
            }

            // The second pass restarts paging from zero, this time over RC categories on the local
            // site that changed in the window.
            skip = 0;
            take = ITEM_CATEGORIES_LOAD_BATCH_SIZE;
            IEnumerable<tRA_SetItemCateg> rcCategoriesBatch = await rcItemManager.GetItemCategoriesAsync(
                rcConnectionString,
                localSiteId,
                skip,
                take,
                lastSynchronizationTime,
                currentTime);

            // Each iteration handles one RC page: mapping lookup by RC id, Pantheon read by mapped
            // id, merge, and a single transfer of inserts and updates to Pantheon.
            while (rcCategoriesBatch.Any())
            {
                Dictionary<int, DataContracts.CodeChanges> changedIdsDict = primaryKeyChanges.ChangedKeys.ToDictionary(
                    keyChange => keyChange.anQId,
                    keyChange => keyChange);

                Dictionary<int, Boolean> deletedIdsDict = primaryKeyChanges.DeletedAnQIds.ToDictionary(
                    id => id,
                    id => true);

                int[] rcIdsToLoad = rcCategoriesBatch.Select(s => s.product_category_id).ToArray();

                // Mappings are looked up by local id here, with a null Pantheon-id argument. RC
                // rows without a mapping contribute no Pantheon id and become insert candidates in
                // the merge.
                IEnumerable<tRA_SyncDataMapping> dataMap = await rcDataMappingManager.GetDataMappingForTable("tRA_SetItemCateg", rcIdsToLoad, null);
                int[] paIdsToLoad = dataMap.Select(map => map.pantheon_id).ToArray();

                // Rows with no mapping are treated as unmapped by the merge whatever this call
                // returns, because their mapped id is 0.
                IEnumerable<DataContracts.tRA_SetItemCateg_DestinationContract> pantheonCategories = await this.apiClient.GetItemCategoriesByIds(
                   encryptedPantheonConnectionString,
                   masterSiteId,
                   lastSyncStatus.build,
                   lastSyncStatus.revision,
                   paIdsToLoad);

                // As in the first pass, a null result signals a failed read and stops the sync.
                if (pantheonCategories == null)
                {
                    return ResponseCodes.DESTINATION_READ_FAILED;
                }

                // Only RC-side changes are acted on here: the merge yields inserts for unmapped RC
                // rows and updates where the RC version is newer.
                IEnumerable<DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract>> mergedCategories = this._mergeItemCategoriesRcToPa(
                    lastSynchronizationTime,
                    rcCategoriesBatch,
                    pantheonCategories,
                    dataMap);

                List<DataContracts.tHE_SetItemCateg_DestinationContract> pantheonCategoriesForUpdate = new List<DataContracts.tHE_SetItemCateg_DestinationContract>();
                List<DataContracts.tHE_SetItemCateg_DestinationContract> pantheonCategoriesForInsert = new List<DataContracts.tHE_SetItemCateg_DestinationContract>();

                foreach (DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract> category in mergedCategories)
                {
                    switch (category.OperationType)
                    {
                        // Both insert and update contracts use the RC id as ReferredId. For
                        // inserts PantheonId is 0, because Pantheon has not yet assigned an id.
                        case ProcessingOperationType.INSERT_PANTHEON:
                            DataContracts.tHE_SetItemCateg_DestinationContract categoryForInsertion =
                               new DataContracts.tHE_SetItemCateg_DestinationContract
                               {
                                   PantheonId = category.PantheonId,
                                   RcId = category.RcId,
                                   ReferredId = category.RcId,
                                   acName = category.ItemValue.acName,
                                   code = category.ItemValue.code,
                                   system_version_uts = category.ItemValue.system_version_uts
                               };
                            pantheonCategoriesForInsert.Add(categoryForInsertion);
                            break;

                        case ProcessingOperationType.UPDATE_PANTHEON:
                            DataContracts.tHE_SetItemCateg_DestinationContract categoryForUpdate =
                                new DataContracts.tHE_SetItemCateg_DestinationContract
                                {
                                    PantheonId = category.PantheonId,
                                    RcId = category.RcId,
                                    ReferredId = category.RcId,
                                    acName = category.ItemValue.acName,
                                    code = category.ItemValue.code,
                                    system_version_uts = category.ItemValue.system_version_uts
                                };
                            pantheonCategoriesForUpdate.Add(categoryForUpdate);
                            break;

                    }
                }

                // A single transfer call carries both lists, and it is skipped when both are
                // empty.
                if (pantheonCategoriesForInsert.Any() || pantheonCategoriesForUpdate.Any())
                {
                    DataTransferResponse paUpdateResult = await apiClient.TransferItemCategories(
                        encryptedPantheonConnectionString,
                        masterSiteId,
                        lastSyncStatus.build,
                        lastSyncStatus.revision,
                        pantheonCategoriesForInsert,
                        pantheonCategoriesForUpdate);

                    // When any error is reported, the errors are logged and no mappings are
                    // recorded for this page, even for rows the response lists as inserted, so
                    // those RC rows stay unmapped.
                    if (paUpdateResult.HasAnyErrors)
                    {
                        IEnumerable<tRA_SyncErrorData> errorList = paUpdateResult.Errors.Select(error => new tRA_SyncErrorData
                        {
                            created = currentTime,
                            data = string.Join(",", error.Value.ErrorMessages),
                            message = "Error transferring item categories.",
                            referred_id = error.Key,
                            site_id = masterSiteId,
                            type = ErrorDataType.Categories.ToString()
                        });

                        await this._rcMasterRepository.InsertMultipleSyncErrorDataLog(errorList);
                    }
                    else if (paUpdateResult.InsertedRowIdCodes.Any())
                    {
                        // Each inserted Pantheon row is paired with its RC row by finding the
                        // merged item whose code equals the returned code. This comparison is
                        // exact and case-sensitive, unlike the trimmed, lower-cased match in the
                        // mapping step, and First throws if no merged item has that code.
                        List<tRA_SyncDataMapping> mappingToInsert = new List<tRA_SyncDataMapping>();

                        foreach (PantheonApi.Contracts.DataContracts.RowIdCodeData rowIdCode in paUpdateResult.InsertedRowIdCodes)
                        {
                            DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract> insertedData =
                                mergedCategories.First(s => s.ItemValue.code == rowIdCode.Code);
                            mappingToInsert.Add(new tRA_SyncDataMapping
                            {
                                local_id = insertedData.RcId,
                                pantheon_id = rowIdCode.Id,
                                table_name = "tRA_SetItemCateg"
                            });
                        }

                        // The new mappings mark these RC rows as mapped, so later pages and later
                        // runs compare them by version instead of inserting them again.
                        await this.rcDataMappingManager.InsertDataMapping(mappingToInsert);
                    }
                }
           
                skip += take;
                rcCategoriesBatch = await rcItemManager.GetItemCategoriesAsync(
                    rcConnectionString,
                    localSiteId,
                    skip,
                    take,
                    lastSynchronizationTime,
                    currentTime);
            }
            
            // Only the RC counts from the first pass make up the total; the second pass adds
            // nothing to it.
            return totalNumberOfAffectedCategories;
        }

        /// <summary>
        /// Decides what each Pantheon category on one page needs on the RC side. The decision uses
        /// the mapping, the loaded RC rows, system_version_uts and, for rows where RC is newer,
        /// pkChanges. Example for a mapped pair: Pantheon version 120 against RC 100 yields
        /// UPDATE_RC, 100 against 120 yields UPDATE_PANTHEON, and equal versions yield nothing.
        /// </summary>
        private IEnumerable<DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract>> _mergeItemCategoriesPaToRc(
            DateTime synchronizationIntervalStartTime,
            IEnumerable<tRA_SetItemCateg> rcCategories,
            IEnumerable<DataContracts.tRA_SetItemCateg_DestinationContract> pantheonCategories,
            Dictionary<int, bool> deletedPantheonCategories,
            Dictionary<int, DataContracts.CodeChanges> pkChanges,
            IEnumerable<tRA_SyncDataMapping> dataMap)
        {
            // ToDictionary throws ArgumentException if two mappings share a pantheon_id.
            Dictionary<int, int> idsMap = dataMap.ToDictionary(
                (m) => m.pantheon_id,
                (m) => m.local_id);

            // Keyed by product_category_id so that a mapped local id finds its RC row directly.
            Dictionary<int, tRA_SetItemCateg> rcCategoriesById = rcCategories.ToDictionary(
                (s) => s.product_category_id,
                (s) => s);

            List<DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract>> categoriesToProcess =
                new List<DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract>>();

            foreach (DataContracts.tRA_SetItemCateg_DestinationContract pantheonCategory in pantheonCategories)
            {
                // A missing mapping is represented by 0, so a mapping whose local_id is 0 is
                // treated the same as no mapping.
                int idFromMap = idsMap.ContainsKey(pantheonCategory.anQId) ? idsMap[pantheonCategory.anQId] : 0;
                // A mapped category whose RC row was not loaded is skipped rather than inserted,
                // which keeps an already mapped Pantheon row from being added to RC a second time.
                if (idFromMap != 0 && !rcCategoriesById.ContainsKey(idFromMap))
                {
                    continue;
                }

                tRA_SetItemCateg rcCategory = idFromMap != 0 ? rcCategoriesById[idFromMap] : null;

                // An unmapped Pantheon category becomes an RC insert with RcId 0 and carries the
                // Pantheon contract unchanged.
                if (rcCategory == null)
                {
                    categoriesToProcess.Add(new DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract>
                    {
                        OperationType = ProcessingOperationType.INSERT_RC,
                        RcId = 0,
                        PantheonId = pantheonCategory.anQId,
                        ItemValue = pantheonCategory
                    });

                    continue;
                }

                // Equal versions produce no item, so unchanged pairs add nothing to any list.
                if (rcCategory.system_version_uts != pantheonCategory.system_version_uts)
                {
                    // When the Pantheon version is newer, the Pantheon contract is written to RC
                    // as it is.
                    if (pantheonCategory.system_version_uts > rcCategory.system_version_uts)
                    {
                        categoriesToProcess.Add(new DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract>
                        {
                            OperationType = ProcessingOperationType.UPDATE_RC,
                            RcId = idFromMap,
                            PantheonId = pantheonCategory.anQId,
                            ItemValue = pantheonCategory
                        });
                    }
                    else
                    {
                        // When the RC version is newer, Pantheon receives the RC name and version
                        // but keeps its own code, so this path does not change a Pantheon code.
                        categoriesToProcess.Add(new DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract>
                        {
                            OperationType = ProcessingOperationType.UPDATE_PANTHEON,
                            RcId = idFromMap,
                            PantheonId = pantheonCategory.anQId,
                            ItemValue = new DataContracts.tRA_SetItemCateg_DestinationContract
                            {
                                system_version_uts = rcCategory.system_version_uts,
                                code = pantheonCategory.code,
                                acName = rcCategory.name,
                                anQId = pantheonCategory.anQId
                            }
                        });

                        // When Pantheon reports a key change for this id and the codes differ
                        // after trimming and lower-casing, a second item makes RC take the
                        // Pantheon code while keeping its own name and version. Example: Pantheon
                        // code "B-2" at version 100 against RC code "b-1" at version 130 yields
                        // both UPDATE_PANTHEON and UPDATE_RC. rcCategory.code must be non-null for
                        // the Trim call.
                        if (pkChanges.ContainsKey(pantheonCategory.anQId) && pantheonCategory.code.Trim().ToLower() != rcCategory.code.Trim().ToLower())
                        {
                            categoriesToProcess.Add(new DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract>
                            {
                                OperationType = ProcessingOperationType.UPDATE_RC,
                                RcId = idFromMap,
                                PantheonId = pantheonCategory.anQId,
                                ItemValue = new DataContracts.tRA_SetItemCateg_DestinationContract
                                {
                                    system_version_uts = rcCategory.system_version_uts,
                                    code = pantheonCategory.code,
                                    acName = rcCategory.name,
                                    anQId = pantheonCategory.anQId
                                }
                            });
                        }
                    }
                }
            }

            return categoriesToProcess;
        }

        /// <summary>
        /// Mirror of the Pantheon-to-RC merge for one RC page that acts only on RC-side changes.
        /// Unmapped RC rows become Pantheon inserts, and mapped rows with a newer RC version become
        /// Pantheon updates. An older or equal RC version yields nothing.
        /// </summary>
        private IEnumerable<DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract>> _mergeItemCategoriesRcToPa(
            DateTime synchronizationIntervalStartTime,
            IEnumerable<tRA_SetItemCateg> rcCategories,
            IEnumerable<DataContracts.tRA_SetItemCateg_DestinationContract> pantheonCategories,
            IEnumerable<tRA_SyncDataMapping> dataMap)
        {
            // Keyed by local_id; ToDictionary throws ArgumentException if two mappings share one.
            Dictionary<int, int> idsMap = dataMap.ToDictionary(
                (m) => m.local_id,
                (m) => m.pantheon_id);

            Dictionary<int, DataContracts.tRA_SetItemCateg_DestinationContract> pantheonCategoriesById = pantheonCategories.ToDictionary(
                (s) => s.anQId,
                (s) => s);

            List<DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract>> categoriesToProcess =
                new List<DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract>>();

            foreach (tRA_SetItemCateg rcCategory in rcCategories)
            {
                // As in the other merge, 0 stands for no mapping.
                int idFromMap = idsMap.ContainsKey(rcCategory.product_category_id) ? idsMap[rcCategory.product_category_id] : 0;
                // A mapped row whose Pantheon category was not returned is skipped rather than
                // inserted again.
                if (idFromMap != 0 && !pantheonCategoriesById.ContainsKey(idFromMap))
                {
                    continue;
                }

                DataContracts.tRA_SetItemCateg_DestinationContract pantheonCategory = idFromMap != 0 ? pantheonCategoriesById[idFromMap] : null;

                // The insert carries anQId and PantheonId 0. The id that Pantheon assigns comes
                // back in the transfer response, where the caller maps it.
                if (pantheonCategory == null)
                {
                    categoriesToProcess.Add(new DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract>
                    {
                        OperationType = ProcessingOperationType.INSERT_PANTHEON,
                        RcId = rcCategory.product_category_id,
                        PantheonId = 0,
                        ItemValue = new DataContracts.tRA_SetItemCateg_DestinationContract
                        {
                            system_version_uts = rcCategory.system_version_uts,
                            code = rcCategory.code,
                            acName = rcCategory.name,
                            anQId = 0
                        }
                    });

                    continue;
                }

                if (rcCategory.system_version_uts != pantheonCategory.system_version_uts)
                {
                    // Example: RC version 150 against Pantheon 140 yields UPDATE_PANTHEON carrying
                    // the RC code, name and version, while Pantheon 160 against RC 150 yields
                    // nothing here.
                    if (rcCategory.system_version_uts > pantheonCategory.system_version_uts)
                    {
                        categoriesToProcess.Add(new DataProcessingItem<DataContracts.tRA_SetItemCateg_DestinationContract>
                        {
                            OperationType = ProcessingOperationType.UPDATE_PANTHEON,
                            RcId = rcCategory.product_category_id,
                            PantheonId = idFromMap,
                            ItemValue = new DataContracts.tRA_SetItemCateg_DestinationContract
                            {
                                system_version_uts = rcCategory.system_version_uts,
                                code = rcCategory.code,
                                acName = rcCategory.name,
                                anQId = pantheonCategory.anQId
                            }
                        });
                    }
                }
            }

            return categoriesToProcess;
        }

        /// <summary>
        /// Pairs RC categories that have no mapping yet with Pantheon categories of the same
        /// trimmed, lower-cased code, and stores the pairs as mapping rows. Throws
        /// InvalidOperationException when a matched Pantheon id is already mapped. Mappings are
        /// collected across all batches and written once at the end, so a throw in any batch leaves
        /// no new mappings stored.
        /// </summary>
        private async Task _initializeItemCategoriesDataMap(
            string rcConnectionString,
            string pantheonConnectionString,
            int masterSiteId,
            int localSiteId,
            DateTime to,
            int build,
            int revision)
        {
            // The window reaches back to this fixed date rather than to the last sync time, so
            // unmapped rows of any recent age are considered.
            DateTime from = new DateTime(1990, 1, 1);

            // A repository scoped by the connection string and both site ids is built here; the
            // injected mapping repository is not used in this step.
            RcDataMappingRepository dataMapRepository = new RcDataMappingRepository(rcConnectionString, localSiteId, masterSiteId);

            // Gettin unmapped local data
            IEnumerable<PantheonApi.Contracts.DataContracts.RowIdCodeData> unmappedRcData = await dataMapRepository.GetUnmappedConceptRowIdCodes(Concepts.ItemCategories, from, to);
            // Only the codes are sent to Pantheon; the RC ids stay in unmappedRcData for the
            // pairing below.
            List<string> unmappedRcDataCodes = unmappedRcData.Select(ud => ud.Code).ToList();
            List<tRA_SyncDataMapping> mappingToInsert = new List<tRA_SyncDataMapping>();

            Encryption.PantheonEncryptor pantheonEncryptor = Encryption.PantheonEncryptor.GenerateEncryptor();
            string encryptedPantheonConnectionString = pantheonEncryptor.Encrypt(pantheonConnectionString);

            // MoreLinq's Batch splits the codes into consecutive groups of CODE_ID_MAP_BATCH_SIZE,
            // and the last group may be shorter.
            IEnumerable<IEnumerable<string>> batches = unmappedRcDataCodes.Batch(this.CODE_ID_MAP_BATCH_SIZE);
            foreach (IEnumerable<string> batch in batches)
            {
                // Gettin unmapped remote data
                IEnumerable<PantheonApi.Contracts.DataContracts.RowIdCodeData> unmappedPaData = await apiClient.GetItemCategoriesMapByCodes(
                        encryptedPantheonConnectionString,
                        masterSiteId,
                        build,
                        revision,
                        batch);

                // Codes are normalized by trimming and lower-casing, so " Abc" and "abc" pair with
                // each other. Two returned codes that normalize alike make ToDictionary throw
                // ArgumentException.
                Dictionary<string, int> unmappedPaDataDict = unmappedPaData.ToDictionary(
                    up => up.Code.Trim().ToLower(),
                    up => up.Id);

                int[] unmappedPaDataId = unmappedPaDataDict.Values.ToArray();

                // An empty lookup result skips the collision check.
                if (unmappedPaDataId.Any())
                {
                    IEnumerable<tRA_SyncDataMapping> alreadyMapped = await dataMapRepository.GetDataMappingForTable("tRA_SetItemCateg", null, unmappedPaDataId);
                    // If a Pantheon id already has a mapping while its code also matches an
                    // unmapped RC row, that Pantheon row would gain a second RC partner, so the
                    // whole step stops instead.
                    if (alreadyMapped.Any())
                    {
                        throw new InvalidOperationException("Error: Possible key colision while mapping item categories.");
                    }
                }

                // compileing results
                foreach (PantheonApi.Contracts.DataContracts.RowIdCodeData data in unmappedRcData)
                {
                    // Every unmapped RC row is checked again against this batch's result, and it
                    // pairs in the batch whose lookup returned its normalized code. Two unmapped
                    // RC rows whose codes normalize alike both receive the same pantheon_id.
                    string key = data.Code.Trim().ToLower();
                    if (unmappedPaDataDict.ContainsKey(key))
                    {
                        mappingToInsert.Add(
                            new tRA_SyncDataMapping
                            {
                                local_id = data.Id,
                                pantheon_id = unmappedPaDataDict[key],
                                table_name = ItemCategories.TableName
                            });
                    }
                }
            }

            // The collected mappings are inserted in one call, and only when at least one pair was
            // found.
            if (mappingToInsert.Any())
            {
                await dataMapRepository.InsertDataMapping(mappingToInsert);
            }
        }
    }
}
