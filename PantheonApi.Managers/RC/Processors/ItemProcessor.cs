/*
 * Synchronizes item records in both directions between the Pantheon side, reached through an API
 * client, and the RC database. A shared table links each Pantheon id to an RC id. Each run first
 * links unmapped RC items to Pantheon rows with matching codes. It then pages through Pantheon
 * changes in batches of 50: it validates them, resolves unit, category, type and tax ids, and
 * compares version timestamps to split them into RC inserts, updates and deactivations or Pantheon
 * updates. A second paged pass pushes unmapped or newer RC items to Pantheon and records mappings
 * for inserted rows. Failures go to the sync error log and, for RC-side problems, end the run with
 * a response code.
 */
using Encryption;
using static MoreLinq.Extensions.BatchExtension;
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts;
using static PantheonApi.Common.SynchronizationConcepts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.DbModels.RC.Master;
using PantheonApi.Data.Repositories.RcRepositories;
using PantheonApi.Data.Repositories.RcRepositories.Master;
using PantheonApi.RaClientServices;
using PantheonSync.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.RC.Processors
{
    /// <summary>
    /// Holds only its collaborators and batch sizes. Every per-run value, such as page offsets, id
    /// maps and pending lists, lives in locals of _syncItems, so each process call on one instance
    /// starts fresh apart from what it reads from the stores.
    /// </summary>
    public class ItemProcessor
    {
        /// <summary>
        /// Page size for both passes. Each GetItems and GetItemsAsync call asks for this many rows,
        /// and skip grows by it after every page, so pages start at offsets 0, 50, 100 and so on.
        /// </summary>
        private static readonly int ITEMS_TRANSFER_BATCH_SIZE = 50;
        /// <summary>
        /// Number of unmapped RC codes sent per GetItemsMapByCodes call in _initializeItemsDataMap,
        /// supplied by the caller. With 120 codes and a size of 50, the codes go out in three
        /// requests of 50, 50 and 20. It must be positive, since MoreLinq's Batch rejects a size of
        /// zero or less.
        /// </summary>
        private readonly int CODE_ID_MAP_BATCH_SIZE;

        /// <summary>
        /// Target of every sync error log entry written here, both single entries and bulk inserts.
        /// </summary>
        private RcMasterRepository _rcMasterRepository;
        /// <summary>
        /// Gateway to the Pantheon side. It reads changed items, key changes, and items by id or by
        /// code, and writes items back through TransferItems. Every call in this class passes it
        /// the encrypted connection string.
        /// </summary>
        private RcApiClient apiClient;
        /// <summary>
        /// Mapping store between Pantheon ids and RC ids for "tRA_SetItem". _syncItems reads and
        /// extends it and hands it to the validator and the dependency initializers.
        /// _initializeItemsDataMap builds its own repository instead of using this field.
        /// </summary>
        private RcDataMappingRepository rcDataMappingManager;

        /// <summary>
        /// Stores the collaborators as given, without checks, so a null argument surfaces only when
        /// process first uses it.
        /// </summary>
        public ItemProcessor(RcMasterRepository rcMasterRepository, RcApiClient apiClient, 
            RcDataMappingRepository rcDataMappingManager, int CODE_ID_MAP_BATCH_SIZE)
        {
            _rcMasterRepository = rcMasterRepository;
            this.apiClient = apiClient;
            this.rcDataMappingManager = rcDataMappingManager;
            this.CODE_ID_MAP_BATCH_SIZE = CODE_ID_MAP_BATCH_SIZE;
        }

        /// <summary>
        /// Runs the code-based mapping pass before the two-way sync, so items already present on
        /// both sides are linked before _syncItems uses mapping lookups to choose between insert
        /// and update. Only an InvalidOperationException from that pass is caught: it is logged as
        /// RA_ITEM_DATAMAP and the method returns -1 without syncing. Any other exception type
        /// propagates to the caller.
        /// </summary>
        public async Task<int> process(int masterSiteId, int localSiteId, DateTime lastSynchronizationTime, DateTime currentTime, vRA_LastSyncStatus lastSyncStatus, string pantheonConnectionString, string rcConnectionString)
        {
            try
            {
                // Build and revision are passed as 0 here, while _syncItems passes
                // lastSyncStatus.build and lastSyncStatus.revision to every API call.
                await _initializeItemsDataMap(rcConnectionString, pantheonConnectionString, masterSiteId, localSiteId, currentTime, 0, 0);
            }
            catch (InvalidOperationException ioe)
            {
                // Site id, source, message and stack trace are joined into the data field,
                // separated by blank lines; the second field is passed as null.
                await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.RA_ITEM_DATAMAP, "Data mapping failed.", null, "SiteID: " + masterSiteId + "\n\n SOURCE:" + ioe.Source + "\n\n MESSAGE:" + ioe.Message + "\n\n STACKTRACE:" + ioe.StackTrace);
                return -1;
            }

            // The result is either the count of RC rows affected or one of the ResponseCodes
            // values returned when a step stops the run early.
            return await _syncItems(masterSiteId, localSiteId, lastSynchronizationTime, currentTime, lastSyncStatus, pantheonConnectionString, rcConnectionString);
        }

        /// <summary>
        /// Makes two paged passes over the same time window. The first reads Pantheon items from
        /// skip 0, validates and maps them, merges them with their mapped RC rows, and applies the
        /// resulting RC writes and Pantheon updates page by page. The second restarts at skip 0,
        /// reads RC items, and sends unmapped or newer ones to Pantheon, recording new mappings. A
        /// failed dependency load, RC read or RC write returns a ResponseCodes value at once.
        /// Pantheon transfer errors are only logged, and the pass goes on.
        /// </summary>
        private async Task<int> _syncItems(int masterSiteId, int localSiteId, DateTime lastSynchronizationTime, DateTime currentTime, vRA_LastSyncStatus lastSyncStatus, string pantheonConnectionString, string rcConnectionString)
        {
            // Every apiClient call below takes the encrypted form; the plain Pantheon connection
            // string is not used again in this method.
            PantheonEncryptor encryptor = PantheonEncryptor.GenerateEncryptor();
            string encryptedPantheonConnectionString = encryptor.Encrypt(pantheonConnectionString);

            // One manager serves every RC read and write in both passes and is also handed to the
            // dependency initializers.
            RcItemManager rcItemManager = new RcItemManager();

            // Sums only the counts returned by the RC insert, update and delete calls; items
            // written to Pantheon do not add to it. Example: a page with 3 RC inserts and 2 RC
            // updates adds 5.
            int totalNumberOfAffectedItems = 0;
            int skip = 0;
            int take = ITEMS_TRANSFER_BATCH_SIZE;

            //Validacija -- Dobijanje/mapiranje primary kljuceva sifranika tIN_Items
            PrimaryKeyStringChangesData primaryKeyChangesData =  await apiClient.GetItemPrimaryKeyStringChanges(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, lastSynchronizationTime, currentTime);


            // Pantheon items whose code changed in the window, keyed by anQId; the merge uses this
            // to carry a new Pantheon code over to RC. ToDictionary throws ArgumentException if an
            // anQId appears twice.
            Dictionary<int, CodeChanges> changedIdsDict = primaryKeyChangesData.ChangedKeys.ToDictionary(keyChange => keyChange.anQId, keyChange => keyChange);
            // Pantheon ids deleted in the window. They are appended to the mapping lookup of every
            // processed page, so their RC rows are read and the merge can deactivate them. Because
            // they are added on every page, only the merge's is_active test keeps a row that is
            // already "N" from being queued again.
            Dictionary<int, bool> deletedIdsDict = primaryKeyChangesData.DeletedAnQIds.ToDictionary(id => id, id => true);


            //Dobijanje prvog batch-a za validaciju i razvrstavanje
            tRA_ItemsWithDeletes_DestinationContract pantheonItemsBatch = await apiClient.GetItems(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, lastSynchronizationTime, currentTime, skip, take, true);

            //Validiranje prvog batch-a
            PantheonItemListTransferValidationResult validator = new PantheonItemListTransferValidationResult();
            // The first page is fetched and validated before the loop. The loop then always works
            // on the page held in pantheonItemsBatch and validationResult, and each branch ends by
            // fetching and validating the next one.
            PantheonItemListTransferValidationResult validationResult = await validator.Validate(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, pantheonItemsBatch.Items, apiClient, rcDataMappingManager);

            //Sumiranje rezultata validacije svih batch-eva
            PantheonItemListTransferValidationResult totalValidationResult = new PantheonItemListTransferValidationResult();
            // Collects validation errors from every page. They are written in one bulk log insert
            // after the Pantheon pass ends.
            totalValidationResult.MergeValidationResults(validationResult);

            // Declared once and rebuilt for each page in both passes, so no page reuses another
            // page's lookup tables.
            RcSynchronizationManager.PantheonItemDependencies pantheonDependencies;
            RcSynchronizationManager.RcItemDependencies rcDependencies;

            // Stops at the first empty page. Every branch adds take to skip before fetching, so
            // each iteration moves forward exactly one page. For example, 120 changed items give
            // pages at skip 0, 50 and 100, then an empty page at 150 ends the loop.
            while (pantheonItemsBatch.Items.Any())
            {
                //Ako je ceo batch validiranih stavki prazan ------------------------------------------
                if (!validationResult.ValidItems.Any())
                {
                    //Učitavanje sledećeg batch-a i validiranje ceo proces ponoviti
                    skip += take;

                    pantheonItemsBatch = await apiClient.GetItems(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, lastSynchronizationTime, currentTime, skip, take, true);
                    validationResult = await validator.Validate(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, pantheonItemsBatch.Items, apiClient, rcDataMappingManager);
                    totalValidationResult.MergeValidationResults(validationResult);
                }
                else
                {
                    //Ako je ceo batch validiranih stavki NIJE prazan -. sve te stavke koje su ::VALIDNE::, se procesiraju na RC strani
                    pantheonDependencies = new RcSynchronizationManager.PantheonItemDependencies();
                    // Either failure stops the whole sync with TRANSFER_FAILED, and rows already
                    // written for earlier pages stay written. InvalidOperationException is logged
                    // as RA_ITEM_TRANSFER; anything else is logged as RA_ITEM_MAPPING with a
                    // "Mapping: " prefix.
                    try
                    {
                        await pantheonDependencies.Initialize(encryptedPantheonConnectionString, rcConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, validationResult.ValidItems, apiClient, rcDataMappingManager, rcItemManager);
                    }
                    catch (InvalidOperationException ioe)
                    {
                        await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.RA_ITEM_TRANSFER, ioe.Message, null, ioe.StackTrace);
                        return ResponseCodes.TRANSFER_FAILED;
                    }
                    catch (Exception e)
                    {
                        await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.RA_ITEM_MAPPING, "Mapping: " + e.Message, null, e.StackTrace);
                        return ResponseCodes.TRANSFER_FAILED;
                    }

                    // Holds the items whose unit, category and type all resolve to both a Pantheon
                    // id and an RC id; only these reach the merge.
                    List<tRA_SetItem_DestinationContract> paItemsToProcess = new List<tRA_SetItem_DestinationContract>();

                    //Mapiranje setova koje se procesiraju.
                    foreach (tRA_SetItem_DestinationContract item in validationResult.ValidItems)
                    {
                        var itemValidationResult = new ValidationResultData(item.anQId, item.code, 0);

                        //Get PA Unit mare
                        if (!pantheonDependencies.MeasurementUnitPaCodeToIdMap.ContainsKey(item.tHE_SetItem_acUm))
                        {
                            itemValidationResult.AddError("Unknown PA MU code: " + item.tHE_SetItem_acUm + ".");
                        }
                        else
                        {
                            // The resolved ids are written onto the item itself, so the contract
                            // object carries them onward.
                            item.PaMeasurementUnitId = pantheonDependencies.MeasurementUnitPaCodeToIdMap[item.tHE_SetItem_acUm];

                            if (!pantheonDependencies.MeasurementUnitPaToRcIdMap.ContainsKey(item.PaMeasurementUnitId))
                            {
                                itemValidationResult.AddError($"Unknown RC Unit for PA Id: {item.PaMeasurementUnitId}");
                            }
                            else
                            {
                                item.RcMeasurementUnitId = pantheonDependencies.MeasurementUnitPaToRcIdMap[item.PaMeasurementUnitId];
                            }
                        }

                        //Get PA Category
                        if (!pantheonDependencies.ItemCategoriesPaCodeToIdMap.ContainsKey(item.tHE_SetItem_acClassif))
                        {
                            itemValidationResult.AddError("Unknown PA Category code: " + item.tHE_SetItem_acClassif + ".");
                        }
                        else
                        {
                            item.PaCategoryId = pantheonDependencies.ItemCategoriesPaCodeToIdMap[item.tHE_SetItem_acClassif];

                            if (!pantheonDependencies.ItemCategoriesPaToRcIdMap.ContainsKey(item.PaCategoryId))
                            {
                                itemValidationResult.AddError($"Unknown RC Category for PA Id: {item.PaCategoryId} ");
                            }
                            else
                            {
                                item.RcCategoryId = pantheonDependencies.ItemCategoriesPaToRcIdMap[item.PaCategoryId];
                            }
                        }

                        //Get PA Type
                        if (!pantheonDependencies.ItemTypesPaCodeToDataMap.ContainsKey(item.tHE_SetItem_acSetOfItem))
                        {
                            itemValidationResult.AddError("Unknown PA Type code: " + item.tHE_SetItem_acSetOfItem);
                        }
                        else
                        {
                            // Types are keyed to a data record rather than an id; that record's
                            // anQId is the Pantheon type id used for the RC lookup.
                            item.PaTypeId = pantheonDependencies.ItemTypesPaCodeToDataMap[item.tHE_SetItem_acSetOfItem].anQId;

                            if (!pantheonDependencies.ItemTypesPaToRcIdMap.ContainsKey(item.PaTypeId))
                            {
                                itemValidationResult.AddError($"Unknown RC Type for PA Id: {item.PaTypeId} ");
                            }
                            else
                            {
                                item.RcTypeId = pantheonDependencies.ItemTypesPaToRcIdMap[item.PaTypeId];
                            }
                        }

                        // An item with any error is added to the run-wide report and left out of
                        // this page's processing.
                        if (itemValidationResult.HasError)
                        {
                            totalValidationResult.AddError(itemValidationResult);
                        }
                        else
                        {
                            // PantheonId is what the mapping lookup and the RcId matching below
                            // compare on, so it must be set before the item is queued.
                            item.PantheonId = item.anQId; //ovo izgleda redundantno; ali u ovom trenutku iz validacije dolazi na muke. 
                            paItemsToProcess.Add(item);
                        }
                    }

                    //Svi su ti setovi bili nevalidni (vecinom locn deps )
                    if (!paItemsToProcess.Any())
                    {
                        skip += take;

                        pantheonItemsBatch = await apiClient.GetItems(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, lastSynchronizationTime, currentTime, skip, take, true);
                        validationResult = await validator.Validate(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, pantheonItemsBatch.Items, apiClient, rcDataMappingManager);
                        totalValidationResult.MergeValidationResults(validationResult);
                    }
                    else
                    { 
                        //Mapiranje postojećih mapiranja za ove stavke.
                        List<int> paIdsReceived = paItemsToProcess.Select(item => item.PantheonId).ToList();
                        paIdsReceived.AddRange(deletedIdsDict.Keys);
                        // Called with Pantheon ids in the third argument; the RC pass further down
                        // passes RC ids in the second argument instead.
                        var dataMap = await rcDataMappingManager.GetDataMappingForTable("tRA_SetItem", null, paIdsReceived.ToArray());

                        // RC ids of every mapping found, including those of deleted Pantheon
                        // items. These ids decide which RC rows are read below.
                        int[] existingMappingsRcIds = dataMap.Select(map => map.local_id).ToArray();

                        //Mapiranje RcId-jeva u tIN_Items na mapiane vrednosti
                        foreach(tRA_SyncDataMapping map in dataMap)
                        {
                            foreach(tRA_SetItem_DestinationContract setItemSet in paItemsToProcess)
                            {
                                if(setItemSet.PantheonId == map.pantheon_id)
                                {
                                    setItemSet.RcId = map.local_id;
                                    break;
                                }
                            }
                        }


                        //Dobavljanje svih postojećih stavki sa RC strane koje pripadaju ovom batch-u
                        IEnumerable<tRA_SetItem> rcItemsToPaBatch = await rcItemManager.GetItemsByIdsAsync(rcConnectionString, existingMappingsRcIds);

                        if (rcItemsToPaBatch == null)
                        {
                            return ResponseCodes.DESTINATION_READ_FAILED;
                        }


                        //Mapiranje postojećih mapiranja za ove stavke.
                        rcDependencies = new RcSynchronizationManager.RcItemDependencies();
                        try
                        {
                            await rcDependencies.Initialize(encryptedPantheonConnectionString, rcConnectionString, masterSiteId, localSiteId, lastSyncStatus.build, lastSyncStatus.revision, rcItemsToPaBatch, apiClient, rcDataMappingManager, rcItemManager);
                        }
                        catch (InvalidOperationException ioe)
                        {
                            await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.RA_ITEM_TRANSFER, ioe.Message, null, ioe.StackTrace);
                            return ResponseCodes.TRANSFER_FAILED;
                        }
                        catch (Exception e)
                        {
                            await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.RA_ITEM_MAPPING, "Mapping: " + e.Message, null, e.StackTrace);
                            return ResponseCodes.TRANSFER_FAILED;
                        }


                        //Nakon svih potrebnih zavisnosti, spajanje svih stavki iz baze i pristiglih iz RCa
                        IEnumerable<DataProcessingItem<tRA_SetItem_DestinationContract>> mergedItems = _mergeItemsPaToRc(localSiteId, lastSynchronizationTime, rcItemsToPaBatch, paItemsToProcess, deletedIdsDict, changedIdsDict, dataMap, rcDependencies, pantheonDependencies);

                        List<tHE_SetItem_DestinationContract> paItemsToUpdate = new List<tHE_SetItem_DestinationContract>();
                        List<tRA_SetItem_DestinationContract> rcItemsToUpdate = new List<tRA_SetItem_DestinationContract>();
                        List<tRA_SetItem_DestinationContract> rcItemsToInsert = new List<tRA_SetItem_DestinationContract>();
                        List<tRA_SetItem_DestinationContract> rcItemsToDelete = new List<tRA_SetItem_DestinationContract>();

                        // The merge puts the ids on the wrapper, so for RC operations they are
                        // copied onto ItemValue, the object handed to the RC manager.
                        // _mergeItemsPaToRc never produces INSERT_PANTHEON, so no case is needed
                        // for it.
                        foreach(var item in mergedItems)
                        {
                            switch (item.OperationType)
                            {
                                // For INSERT_RC the merge set RcId to 0, so the value reaches the
                                // insert without an RC id.
                                case ProcessingOperationType.INSERT_RC:
                                    item.ItemValue.RcId = item.RcId;
                                    item.ItemValue.PantheonId = item.PantheonId;
                                    rcItemsToInsert.Add(item.ItemValue);
                                    break;

                                case ProcessingOperationType.UPDATE_RC:
                                    item.ItemValue.RcId = item.RcId;
                                    item.ItemValue.PantheonId = item.PantheonId;
                                    rcItemsToUpdate.Add(item.ItemValue);
                                    break;

                                case ProcessingOperationType.DELETE_RC:
                                    item.ItemValue.RcId = item.RcId;
                                    item.ItemValue.PantheonId = item.PantheonId;
                                    rcItemsToDelete.Add(item.ItemValue);
                                    break;

                                case ProcessingOperationType.UPDATE_PANTHEON:
                                    // Builds a Pantheon update from the RC-derived value the merge
                                    // produced. ReferredId carries the RC id, and anQId names the
                                    // Pantheon row to update.
                                    var itemsToUpdateSet = new tHE_SetItem_DestinationContract()
                                    {
                                        RcId = item.RcId,
                                        PantheonId = item.PantheonId,

                                        ReferredId = item.RcId,
                                        code = item.ItemValue.code,
                                        system_version_uts = item.ItemValue.system_version_uts,

                                        name = item.ItemValue.name,
                                        acVatCode = item.ItemValue.acVatCode,
                                        upc_code = item.ItemValue.upc_code,
                                        anprice = item.ItemValue.anprice, 
                                        default_quantity = item.ItemValue.default_quantity,
                                        is_active = item.ItemValue.is_active,
                                        is_for_sale = item.ItemValue.is_for_sale,
                                        is_scale = item.ItemValue.is_scale,
                                        is_whole = item.ItemValue.is_whole,
                                        min_stock = item.ItemValue.min_stock,
                                        picture_id = item.ItemValue.picture_id,
                                        price = item.ItemValue.price,
                                        price_commission = item.ItemValue.price_commission,
                                        price_fee = item.ItemValue.price_fee,
                                        price_with_tax = item.ItemValue.price_with_tax,
                                        setItemtype_id = item.ItemValue.setItemtype_id,
                                        site_id = item.ItemValue.site_id,
                                        tHE_SetItem_acClassif = item.ItemValue.tHE_SetItem_acClassif,
                                        tHE_SetItem_acSetOfItem = item.ItemValue.tHE_SetItem_acSetOfItem,
                                        tHE_SetItem_acUm = item.ItemValue.tHE_SetItem_acUm,
                                        anVat = item.ItemValue.anVat,
                                         anQId = item.PantheonId
                                    };

                                    paItemsToUpdate.Add(itemsToUpdateSet);
                                    break;

                            }
                        }


                        //Inserting items into RC
                        if (rcItemsToInsert.Any())
                        {
                            var insertedItems = await rcItemManager.InsertItemsAsync(rcConnectionString, localSiteId, currentTime, rcItemsToInsert, pantheonDependencies.ItemTypesPaCodeToDataMap);
                            if (insertedItems < 0)
                            {
                                // The log lists every Pantheon id in the failed list, for example
                                // "[12,15,40]", because the returned count gives no per-row
                                // detail.
                                var ids = rcItemsToInsert.Select(i => i.PantheonId);
                                var addToMessage = "ERROR ITEMS INSERT PA -> RC, PantheonIds: [" + string.Join(",", ids) + "]  ||  ";

                                await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.RA_SITEMS_TRANSFER, "Items insert PA -> RC error.", null, addToMessage);
                                return ResponseCodes.INSERT_FAILED;
                            }

                            // A non-negative count is added to the run total.
                            totalNumberOfAffectedItems += insertedItems;
                        }
                        //Updating items in RC
                        if (rcItemsToUpdate.Any())
                        {
                            var updatedItems = await rcItemManager.UpdateItemsAsync(rcConnectionString, localSiteId, currentTime, rcItemsToUpdate, pantheonDependencies.ItemTypesPaCodeToDataMap);

                            if (updatedItems < 0)
                            {
                                var ids = rcItemsToUpdate.Select(i => i.PantheonId);
                                var addToMessage = "ERROR ITEMS UPDATE PA -> RC, PantheonIds: [" + string.Join(",", ids) + "]  ||  ";

                                await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.RA_SITEMS_TRANSFER, "Items update PA -> RC error.", null, addToMessage);
                                return ResponseCodes.UPDATE_FAILED;
                            }

                            totalNumberOfAffectedItems += updatedItems;
                        }
                        //Deleting items from RC
                        if (rcItemsToDelete.Any())
                        {
                            // Deletion takes no type map; each value carries only site_id plus the
                            // ids set above.
                            var deletedItems = await rcItemManager.DeleteItemsAsync(rcConnectionString, localSiteId, currentTime, rcItemsToDelete);
                            if (deletedItems < 0)
                            {
                                var ids = rcItemsToDelete.Select(i => i.PantheonId);
                                var addToMessage = "ERROR ITEMS DELETE PA -> RC, PantheonIds: [" + string.Join(",", ids) + "]  ||  ";

                                await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.RA_SITEMS_TRANSFER, "Items delete PA -> RC error.", null, addToMessage);
                                // A delete failure returns TRANSFER_FAILED rather than a
                                // delete-specific code.
                                return ResponseCodes.TRANSFER_FAILED;
                            }

                            totalNumberOfAffectedItems += deletedItems;
                        }

                        //Updating items in Pantheon and inserting new item mappings
                        if (paItemsToUpdate.Any())
                        {
                            // This pass sends only updates to Pantheon, so the insert list is
                            // empty and no new mappings arise here.
                            var transferItemsResponse = await apiClient.TransferItems(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, new List<tHE_SetItem_DestinationContract>(), paItemsToUpdate);


                            // Pantheon errors are logged but do not stop the sync; the loop still
                            // moves on to the next page.
                            if (transferItemsResponse.HasAnyErrors)
                            {
                                // Every RC id in the batch is prefixed to each error's own
                                // messages, and referred_id takes the error's key, so each log row
                                // names both the batch and the failing entry.
                                var ids = paItemsToUpdate.Select(i => i.RcId);
                                var errorData = "ERROR ITEMS RC -> PA, RcIds: [" + string.Join(",", ids) + "]  ||  ";

                                var errorDataList = transferItemsResponse.Errors.Select(error => new tRA_SyncErrorData()
                                {
                                    created = currentTime,
                                    data = errorData + string.Join(",", error.Value.ErrorMessages),
                                    message = "Items transfer RC -> PA error.",
                                    referred_id = error.Key,
                                    site_id = masterSiteId,
                                    type = ErrorDataType.RA_SITEMS_TRANSFER.ToString()
                                });

                                await _rcMasterRepository.InsertMultipleSyncErrorDataLog(errorDataList);
                            }
                        }

                        // Advances after a processed page, the same step the two skip branches
                        // above take.
                        skip += take;
                        pantheonItemsBatch = await apiClient.GetItems(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, lastSynchronizationTime, currentTime, skip, take, true);
                        validationResult = await validator.Validate(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, pantheonItemsBatch.Items, apiClient, rcDataMappingManager);
                        totalValidationResult.MergeValidationResults(validationResult);
                    }
                }
            }

            // Validation errors from all pages are written here after the Pantheon pass has
            // finished. Any early return above skips this logging.
            if (totalValidationResult.HasErrors)
            {
                // Writes one log row per message from GetErrorMessages, each with referred_id null
                // and the same message text and type.
                var validationErrorsData = totalValidationResult.GetErrorMessages().Select(errorMessage => new tRA_SyncErrorData
                {
                    created = currentTime,
                    data = errorMessage,
                    message = "Product validation errors",
                    referred_id = null,
                    site_id = masterSiteId,
                    type = ErrorDataType.RA_SITEMS_TRANSFER.ToString()
                }).ToList();

                await _rcMasterRepository.InsertMultipleSyncErrorDataLog(validationErrorsData);
            }




            //Transfer items iz RC u Pantheon
            skip = 0;

            // Fetches up to take RC items for the local site, between lastSynchronizationTime and
            // currentTime, starting at offset skip.
            var rcItemsBatch = await rcItemManager.GetItemsAsync(rcConnectionString, localSiteId, lastSynchronizationTime, currentTime, skip, take);
            while (rcItemsBatch.Any())
            {
                // product_id is the RC id. The mapping lookup here uses RC ids, the mirror of the
                // Pantheon pass.
                int[] rcItemIds = rcItemsBatch.Select(item => item.product_id).ToArray();
                var dataMap = await rcDataMappingManager.GetDataMappingForTable("tRA_SetItem", rcItemIds, null);

                // Pantheon ids of the mapped RC items. Unmapped RC items have no entry here and
                // become Pantheon inserts in the merge.
                int[] existingMappingsPanIds = dataMap.Select(map => map.pantheon_id).ToArray();


                //Dobavljanje svih postojećih stavki sa Pantheon strane koje pripadaju ovom batch-u
                IEnumerable<tRA_SetItem_DestinationContract> paItemsToRcBatch = await apiClient.GetItemsByIds(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, existingMappingsPanIds);

                if (paItemsToRcBatch == null)
                {
                    return ResponseCodes.DESTINATION_READ_FAILED;
                }


                var receivedPAIds = (paItemsToRcBatch.Select(p => p.anQId)).ToHashSet();
                var nonExistingMaps = dataMap.Where(d => !receivedPAIds.Contains(d.pantheon_id)).ToList();

                //Mapiranje postojećih mapiranja za ove stavke.
                rcDependencies = new RcSynchronizationManager.RcItemDependencies();

                try
                {
                    await rcDependencies.Initialize(encryptedPantheonConnectionString, rcConnectionString, masterSiteId, localSiteId, lastSyncStatus.build, lastSyncStatus.revision, rcItemsBatch, apiClient, rcDataMappingManager, rcItemManager);
                }
                catch (InvalidOperationException ioe)
                {
                    await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.RA_ITEM_TRANSFER, ioe.Message, null, ioe.StackTrace);
                    return ResponseCodes.TRANSFER_FAILED;
                }
                catch (Exception e)
                {
                    await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.RA_ITEM_MAPPING, "Mapping: " + e.Message, null, e.StackTrace);
                    return ResponseCodes.TRANSFER_FAILED;
                }


                //Mapiranje postojećih mapiranja za ove stavke.
                pantheonDependencies = new RcSynchronizationManager.PantheonItemDependencies();
                try
                {
                    // The Pantheon-side tables are built from the Pantheon rows matched to this RC
                    // page, not from validated items.
                    await pantheonDependencies.Initialize(encryptedPantheonConnectionString, rcConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, paItemsToRcBatch, apiClient, rcDataMappingManager, rcItemManager);
                }
                catch (InvalidOperationException ioe)
                {
                    await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.RA_ITEM_TRANSFER, ioe.Message, null, ioe.StackTrace);
                    return ResponseCodes.TRANSFER_FAILED;
                }
                catch (Exception e)
                {
                    await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.RA_ITEM_MAPPING, "Mapping: " + e.Message, null, e.StackTrace);
                    return ResponseCodes.TRANSFER_FAILED;
                }


                //Nakon svih potrebnih zavisnosti, spajanje svih stavki iz baze i pristiglih iz RCa
                IEnumerable<DataProcessingItem<tRA_SetItem_DestinationContract>> mergedItems = _mergeItemsRcToPa(localSiteId, lastSynchronizationTime, rcItemsBatch, paItemsToRcBatch, dataMap, rcDependencies, pantheonDependencies);

                List<tHE_SetItem_DestinationContract> paItemsToInsert = new List<tHE_SetItem_DestinationContract>();
                List<tHE_SetItem_DestinationContract> pantheonItemsToUpdate = new List<tHE_SetItem_DestinationContract>();

                foreach (var item in mergedItems)
                {
                    switch (item.OperationType)
                    {
                        case ProcessingOperationType.INSERT_PANTHEON:
                            // The insert contract leaves anQId at its default because the row has
                            // no Pantheon id yet; ReferredId holds the RC id.
                            var itemsToInsertSet = new tHE_SetItem_DestinationContract()
                            {
                                RcId = item.RcId,
                                PantheonId = item.PantheonId,

                                ReferredId = item.RcId,
                                code = item.ItemValue.code,
                                system_version_uts = item.ItemValue.system_version_uts,

                                name = item.ItemValue.name,
                                acVatCode = item.ItemValue.acVatCode,
                                upc_code = item.ItemValue.upc_code,
                                anprice = item.ItemValue.anprice,
                                default_quantity = item.ItemValue.default_quantity,
                                is_active = item.ItemValue.is_active,
                                is_for_sale = item.ItemValue.is_for_sale,
                                is_scale = item.ItemValue.is_scale,
                                is_whole = item.ItemValue.is_whole,
                                min_stock = item.ItemValue.min_stock,
                                picture_id = item.ItemValue.picture_id,
                                price = item.ItemValue.price,
                                price_commission = item.ItemValue.price_commission,
                                price_fee = item.ItemValue.price_fee,
                                price_with_tax = item.ItemValue.price_with_tax,
                                setItemtype_id = item.ItemValue.setItemtype_id,
                                site_id = item.ItemValue.site_id,
                                tHE_SetItem_acClassif = item.ItemValue.tHE_SetItem_acClassif,
                                tHE_SetItem_acSetOfItem = item.ItemValue.tHE_SetItem_acSetOfItem,
                                tHE_SetItem_acUm = item.ItemValue.tHE_SetItem_acUm,
                                anVat = item.ItemValue.anVat,
                            };

                            paItemsToInsert.Add(itemsToInsertSet);
                            break;

                        case ProcessingOperationType.UPDATE_PANTHEON:
                            var itemsToUpdateSet = new tHE_SetItem_DestinationContract()
                            {
                                RcId = item.RcId,
                                PantheonId = item.PantheonId,

                                ReferredId = item.RcId,
                                code = item.ItemValue.code,
                                system_version_uts = item.ItemValue.system_version_uts,

                                name = item.ItemValue.name,
                                acVatCode = item.ItemValue.acVatCode,
                                upc_code = item.ItemValue.upc_code,
                                anprice = item.ItemValue.anprice,
                                default_quantity = item.ItemValue.default_quantity,
                                is_active = item.ItemValue.is_active,
                                is_for_sale = item.ItemValue.is_for_sale,
                                is_scale = item.ItemValue.is_scale,
                                is_whole = item.ItemValue.is_whole,
                                min_stock = item.ItemValue.min_stock,
                                picture_id = item.ItemValue.picture_id,
                                price = item.ItemValue.price,
                                price_commission = item.ItemValue.price_commission,
                                price_fee = item.ItemValue.price_fee,
                                price_with_tax = item.ItemValue.price_with_tax,
                                setItemtype_id = item.ItemValue.setItemtype_id,
                                site_id = item.ItemValue.site_id,
                                tHE_SetItem_acClassif = item.ItemValue.tHE_SetItem_acClassif,
                                tHE_SetItem_acSetOfItem = item.ItemValue.tHE_SetItem_acSetOfItem,
                                tHE_SetItem_acUm = item.ItemValue.tHE_SetItem_acUm,
                                anVat = item.ItemValue.anVat,
                                anQId = item.PantheonId
                            };

                            pantheonItemsToUpdate.Add(itemsToUpdateSet);
                            break;

                    }
                }


                // Inserts and updates for the page go to Pantheon in a single call.
                if (paItemsToInsert.Any() || pantheonItemsToUpdate.Any())
                {
                    var transferItemsResponse = await apiClient.TransferItems(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, paItemsToInsert, pantheonItemsToUpdate);

                    // Errors are logged and the page ends there. New mappings are written only
                    // when the whole transfer reports no errors, so rows inserted in a transfer
                    // that also reports an error get no mapping from this run.
                    if (transferItemsResponse.HasAnyErrors)
                    {
                        // Each log row lists both the insert RC ids and the update RC ids of the
                        // page.
                        var rcIdsToInsert = paItemsToInsert.Select(i => i.RcId).ToList();
                        var rcIdsToUpdate = pantheonItemsToUpdate.Select(i => i.RcId).ToList();

                        string errorData = "ERROR ITEMS INSERT RC -> PA, RcIds: [" + string.Join(",", rcIdsToInsert) + "], ERROR ITEMS UPDATE RC-> PA, RcIds: [" + string.Join(",", rcIdsToUpdate) + "] ||  ";

                        var errorDataList = transferItemsResponse.Errors.Select(error => new tRA_SyncErrorData()
                        {
                            created = currentTime,
                            data = errorData + string.Join(",", error.Value.ErrorMessages),
                            message = "Items transfer RC -> PA error.",
                            referred_id = error.Key,
                            site_id = masterSiteId,
                            type = ErrorDataType.RA_SITEMS_TRANSFER.ToString()
                        });

                        await _rcMasterRepository.InsertMultipleSyncErrorDataLog(errorDataList);
                    }
                    else if (transferItemsResponse.InsertedRowIdCodes.Any())
                    {
                        var setItemMapsToInsert = new List<tRA_SyncDataMapping>();

                        foreach (RowIdCodeData rowIdCode in transferItemsResponse.InsertedRowIdCodes)
                        {
                            // Links each inserted Pantheon row back to its RC id by matching the
                            // returned code exactly against the merged items, without the TrimEnd
                            // used in _initializeItemsDataMap. The first merged item with that
                            // code wins, whether insert or update. First throws
                            // InvalidOperationException if no merged item has the code, and
                            // nothing in this method catches it.
                            var insertedItem = mergedItems.First(s => s.ItemValue.code == rowIdCode.Code);

                            // pantheon_id comes from the transfer response and local_id from the
                            // merged item.
                            setItemMapsToInsert.Add(new tRA_SyncDataMapping()
                            {
                                local_id = insertedItem.RcId,
                                pantheon_id = rowIdCode.Id,
                                table_name = "tRA_SetItem"
                            });
                        }

                        // Stored so that later runs find the pair and treat these items as mapped.
                        await rcDataMappingManager.InsertDataMapping(setItemMapsToInsert);
                    }
                }

                // Fetches the next RC page; the pass ends on the first empty page.
                skip += take;
                rcItemsBatch = await rcItemManager.GetItemsAsync(rcConnectionString, localSiteId, lastSynchronizationTime, currentTime, skip, take);
            }

            // Reached only after both passes end on an empty page.
            return totalNumberOfAffectedItems;
        }

        /// <summary>
        /// Decides one operation per accepted Pantheon item by looking up its mapped RC row.
        /// Unmapped items become INSERT_RC. Mapped items become UPDATE_RC when Pantheon is newer,
        /// or UPDATE_PANTHEON when RC is newer; mapped deleted ids become DELETE_RC. RC-bound ids
        /// come from paItemDependencies, and Pantheon codes for RC-newer rows come from
        /// rcItemDependencies.
        /// </summary>
        private IEnumerable<DataProcessingItem<tRA_SetItem_DestinationContract>> _mergeItemsPaToRc(int siteId, DateTime synchronizationIntervalStartTime, IEnumerable<tRA_SetItem> rcItems, IEnumerable<tRA_SetItem_DestinationContract> pantheonItems, Dictionary<int, bool> deletedPantheonItems, Dictionary<int, CodeChanges> pkChanges, IEnumerable<tRA_SyncDataMapping> dataMap, RcSynchronizationManager.RcItemDependencies rcItemDependencies, RcSynchronizationManager.PantheonItemDependencies paItemDependencies)
        {
            // ToDictionary throws ArgumentException if two mappings share a Pantheon id.
            Dictionary<int, int> paIdToRaIdMap = dataMap.ToDictionary(m => m.pantheon_id, m => m.local_id);
            // Holds only the RC rows read for this page, keyed by product_id.
            Dictionary<int, tRA_SetItem> rcItemIdDataMap = rcItems.ToDictionary(s => s.product_id, s => s);

            List<DataProcessingItem<tRA_SetItem_DestinationContract>> mergedItemsList = new List<DataProcessingItem<tRA_SetItem_DestinationContract>>();

            foreach (tRA_SetItem_DestinationContract paItem in pantheonItems)
            {
                // 0 stands for "no mapping".
                int rcItemId = paIdToRaIdMap.ContainsKey(paItem.anQId) ? paIdToRaIdMap[paItem.anQId] : 0;
                // If a mapping exists but its RC row was not returned, this indexer throws
                // KeyNotFoundException, which the caller does not catch.
                tRA_SetItem rcItem = rcItemId == 0 ? null : rcItemIdDataMap[rcItemId];

                // An unmapped Pantheon item is queued as INSERT_RC with RcId 0. Unit, category and
                // type were resolved during page validation; the VAT code is looked up here for
                // the first time.
                if (rcItem == null)//Novi Pantheon set item
                {
                    //PA Jedinica mere
                    int paUnitId = paItemDependencies.MeasurementUnitPaCodeToIdMap[paItem.tHE_SetItem_acUm];
                    //PA kategorija stavke
                    int paCategoryId = paItemDependencies.ItemCategoriesPaCodeToIdMap[paItem.tHE_SetItem_acClassif];
                    //PA tip stavke
                    int paTypeId = paItemDependencies.ItemTypesPaCodeToDataMap[paItem.tHE_SetItem_acSetOfItem].anQId;

                    //RC Jedinica mere (iz PA jedinice mere
                    int rcUnitId = paItemDependencies.MeasurementUnitPaToRcIdMap[paUnitId];
                    //RC kategorija stavke
                    int rcCategoryId = paItemDependencies.ItemCategoriesPaToRcIdMap[paCategoryId];
                    //RC tip stavke
                    int rcTypeId = paItemDependencies.ItemTypesPaToRcIdMap[paTypeId];
                    //RC poreska grupa (iz PA poreske grupe)
                    int rcTaxGroupId = paItemDependencies.ItemTaxesPaCodeToRcGroupIdMap[paItem.acVatCode];

                    // The RC ids are written onto the Pantheon item itself, which is also the
                    // value handed to the insert.
                    paItem.RcCategoryId = rcCategoryId;
                    paItem.RcMeasurementUnitId = rcUnitId;
                    paItem.RcTypeId = rcTypeId;
                    paItem.RcTaxGroupId = rcTaxGroupId;

                    mergedItemsList.Add(new DataProcessingItem<tRA_SetItem_DestinationContract>
                    {
                        OperationType = ProcessingOperationType.INSERT_RC,
                        RcId = 0,
                        PantheonId = paItem.anQId,
                        ItemValue = paItem
                    });
                }
                else
                {
                    // Both timestamps are compared as text to the second, so sub-second
                    // differences count as equal and the item is skipped: 10:00:00.400 and
                    // 10:00:00.900 both format as 10:00:00. A null Pantheon timestamp throws
                    // InvalidOperationException at .Value.
                    if (rcItem.system_version_uts.ToString("yyyy-MM-dd HH:mm:ss") == paItem.system_version_uts.Value.ToString("yyyy-MM-dd HH:mm:ss"))
                        continue;

                    // This full-precision comparison runs only once the seconds differ. For
                    // example, Pantheon 10:00:01.200 against RC 10:00:00.900 queues an RC update.
                    if (paItem.system_version_uts > rcItem.system_version_uts)//azuriranje setitem u RC PMS
                    {
                        //PA Jedinica mere
                        int paUnitId = paItemDependencies.MeasurementUnitPaCodeToIdMap[paItem.tHE_SetItem_acUm];
                        //PA kategorija stavke
                        int paCategoryId = paItemDependencies.ItemCategoriesPaCodeToIdMap[paItem.tHE_SetItem_acClassif];
                        //PA tip stavke
                        int paTypeId = paItemDependencies.ItemTypesPaCodeToDataMap[paItem.tHE_SetItem_acSetOfItem].anQId;

                        //RC Jedinica mere (iz PA jedinice mere
                        int rcUnitId = paItemDependencies.MeasurementUnitPaToRcIdMap[paUnitId];
                        //RC kategorija stavke
                        int rcCategoryId = paItemDependencies.ItemCategoriesPaToRcIdMap[paCategoryId];
                        //RC tip stavke
                        int rcTypeId = paItemDependencies.ItemTypesPaToRcIdMap[paTypeId];
                        //RC poreska grupa (iz PA poreske grupe)
                        int rcTaxGroupId = paItemDependencies.ItemTaxesPaCodeToRcGroupIdMap[paItem.acVatCode];

                        // These values overwrite what page validation set, from the same maps, and
                        // add the tax group.
                        paItem.RcCategoryId = rcCategoryId;
                        paItem.RcMeasurementUnitId = rcUnitId;
                        paItem.RcTypeId = rcTypeId;
                        paItem.RcTaxGroupId = rcTaxGroupId;

                        mergedItemsList.Add(new DataProcessingItem<tRA_SetItem_DestinationContract>
                        {
                            OperationType = ProcessingOperationType.UPDATE_RC,
                            RcId = rcItemId,
                            PantheonId = paItem.anQId,
                            ItemValue = paItem
                        });
                    }
                    else//azuriranje setitem u Publisher-u
                    {
                        //PA Jedinica mere Id
                        int paUnitId = rcItemDependencies.MeasurementUnitRcToPaIdMap[rcItem.measure_id];
                        //PA kategorija stavke Id
                        int paCategoryId = rcItemDependencies.ItemCategoriesRcToPaIdMap[rcItem.product_category_id];
                        //PA tip stavke Id
                        int paTypeId = rcItemDependencies.ItemTypesRcToPaIdMap[rcItem.setItemType_id.Value];
                        //PA poreska grupa Id
                        float? paTaxGroupFactor = rcItemDependencies.ItemTaxesRcIdToRcDataMap[rcItem.tax_group_id].factor;
                        //PA kod poreske grupe 
                        string paTaxCode = rcItemDependencies.ItemTaxesRcIdToPaCodeMap[rcItem.tax_group_id];

                        //PA jedinica mere kod
                        string paUnitCode = rcItemDependencies.MeasurementUnitsPaIdToPaCodeMap[paUnitId];
                        //PA kategorija stavke kod
                        string paCategoryCode = rcItemDependencies.ItemCategoriesPaIdToPaCodeMap[paCategoryId];
                        //PA tip stavke kod
                        string paTypeCode = rcItemDependencies.ItemTypesPaIdToPaCodeMap[paTypeId];

                        // The RC copy is newer, so a Pantheon update is queued. The lookups above
                        // translate each RC id to a Pantheon id and then to a Pantheon code, and
                        // setItemType_id.Value throws if the RC type is null. In the value,
                        // anprice copies price_with_tax, is_active "Y" becomes "T" and anything
                        // else "F", and picture_id is cleared. anVat is the tax factor times 100,
                        // so 0.2 gives 20, or 0 when the factor is null.
                        mergedItemsList.Add(new DataProcessingItem<tRA_SetItem_DestinationContract>
                        {
                            OperationType = ProcessingOperationType.UPDATE_PANTHEON,
                            RcId = rcItemId,
                            PantheonId = paItem.anQId,
                            ItemValue = new tRA_SetItem_DestinationContract()
                            {
                                PantheonId = paItem.anQId,
                                RcId = rcItem.product_id,
                                system_version_uts = rcItem.system_version_uts,
                                code = rcItem.code,

                                anprice = (decimal)rcItem.price_with_tax,
                                default_quantity = rcItem.default_quantity,
                                is_active = (rcItem.is_active == "Y" ? "T" : "F"),
                                is_for_sale = rcItem.is_for_sale,
                                is_scale = rcItem.is_scale,
                                is_whole = rcItem.is_whole,
                                min_stock = rcItem.min_stock,
                                price = rcItem.price,
                                name = rcItem.name,
                                picture_id = null,
                                price_commission = rcItem.price_commission,
                                price_fee = rcItem.price_fee,
                                price_with_tax = rcItem.price_with_tax,
                                setItemtype_id = rcItem.setItemType_id,
                                site_id = siteId,
                                anQId = paItem.anQId,
                                upc_code = rcItem.upc_code,
                                anVat = paTaxGroupFactor == null ? 0 : (decimal)paTaxGroupFactor.Value * 100,
                                acVatCode = paTaxCode,
                                tHE_SetItem_acClassif = paCategoryCode,
                                tHE_SetItem_acSetOfItem = paTypeCode,
                                tHE_SetItem_acUm = paUnitCode,
                                PaCategoryId = paCategoryId,
                                PaMeasurementUnitId = paUnitId,
                                PaTypeId = paTypeId
                            }
                        });//publisher items to update

                        // When Pantheon also reports a key change for this item and its code
                        // differs from the RC code (ignoring trailing spaces), an RC update is
                        // queued alongside the Pantheon update above. Its value takes the Pantheon
                        // code and the RC ids resolved from the Pantheon side, with every other
                        // field from the RC row. is_active is passed as stored in RC, and anVat is
                        // the raw factor, for example 0.2 rather than 20.
                        if (pkChanges.ContainsKey(paItem.anQId))
                        {
                            if (paItem.code.TrimEnd() != rcItem.code.TrimEnd())//azuriranje setitem u RC PMS
                            {
                                //PA Jedinica mere
                                paUnitId = paItemDependencies.MeasurementUnitPaCodeToIdMap[paItem.tHE_SetItem_acUm];
                                //PA kategorija stavke
                                paCategoryId = paItemDependencies.ItemCategoriesPaCodeToIdMap[paItem.tHE_SetItem_acClassif];
                                //PA tip stavke
                                paTypeId = paItemDependencies.ItemTypesPaCodeToDataMap[paItem.tHE_SetItem_acSetOfItem].anQId;

                                //RC Jedinica mere (iz PA jedinice mere
                                int rcUnitId = paItemDependencies.MeasurementUnitPaToRcIdMap[paUnitId];
                                //RC kategorija stavke
                                int rcCategoryId = paItemDependencies.ItemCategoriesPaToRcIdMap[paCategoryId];
                                //RC tip stavke
                                int rcTypeId = paItemDependencies.ItemTypesPaToRcIdMap[paTypeId];
                                //RC poreska grupa (iz PA poreske grupe)
                                int rcTaxGroupId = paItemDependencies.ItemTaxesPaCodeToRcGroupIdMap[paItem.acVatCode];

                                // These assignments also change paItem, the same object the caller
                                // holds in paItemsToProcess.
                                paItem.RcCategoryId = rcCategoryId;
                                paItem.RcMeasurementUnitId = rcUnitId;
                                paItem.RcTypeId = rcTypeId;
                                paItem.RcTaxGroupId = rcTaxGroupId;

                                // Reread from the same map entry as above, so it holds the same
                                // factor.
                                paTaxGroupFactor = rcItemDependencies.ItemTaxesRcIdToRcDataMap[rcItem.tax_group_id].factor;

                                mergedItemsList.Add(new DataProcessingItem<tRA_SetItem_DestinationContract>
                                {
                                    OperationType = ProcessingOperationType.UPDATE_RC,
                                    RcId = rcItemId,
                                    PantheonId = paItem.anQId,
                                    ItemValue = new tRA_SetItem_DestinationContract()
                                    {
                                        PantheonId = paItem.anQId,
                                        RcId = rcItem.product_id,
                                        system_version_uts = rcItem.system_version_uts,
                                        code = paItem.code,

                                        anprice = (decimal)rcItem.price_with_tax,
                                        default_quantity = rcItem.default_quantity,
                                        is_active = (rcItem.is_active),
                                        is_for_sale = rcItem.is_for_sale,
                                        is_scale = rcItem.is_scale,
                                        is_whole = rcItem.is_whole,
                                        min_stock = rcItem.min_stock,
                                        price = rcItem.price,
                                        name = rcItem.name,
                                        picture_id = null,
                                        price_commission = rcItem.price_commission,
                                        price_fee = rcItem.price_fee,
                                        price_with_tax = rcItem.price_with_tax,
                                        setItemtype_id = rcItem.setItemType_id,
                                        site_id = siteId,
                                        anQId = paItem.anQId,
                                        upc_code = rcItem.upc_code,
                                        anVat = paTaxGroupFactor == null ? 0 : (decimal)(paTaxGroupFactor.Value),
                                        acVatCode = paTaxCode,
                                        tHE_SetItem_acClassif = paCategoryCode,
                                        tHE_SetItem_acSetOfItem = paTypeCode,
                                        tHE_SetItem_acUm = paUnitCode,
                                        RcCategoryId = rcCategoryId,
                                        RcMeasurementUnitId = rcUnitId,
                                        RcTaxGroupId = rcTaxGroupId,
                                        RcTypeId = rcTypeId
                                    }
                                });//publisher items to update                            
                            }
                        }
                    }
                }
            }

            // Deactivation needs a mapping, an RC row read for this page, and an RC row not
            // already marked "N". A deleted id that fails any check is skipped without an error.
            foreach (int paItemId in deletedPantheonItems.Keys)//stavke obrisane u Pantheonu se deaktiviraju u RC
            {
                // TryGetValue is used here, so a missing RC row does not throw, unlike the lookup
                // for accepted items above.
                if (paIdToRaIdMap.TryGetValue(paItemId, out int rcItemId) && rcItemIdDataMap.TryGetValue(rcItemId, out tRA_SetItem rcItem) && rcItem.is_active != "N")
                {
                    // The value carries only site_id; the caller copies the ids onto it before
                    // deletion.
                    mergedItemsList.Add(new DataProcessingItem<tRA_SetItem_DestinationContract>
                    {
                        OperationType = ProcessingOperationType.DELETE_RC,
                        RcId = rcItemId,
                        PantheonId = paItemId,
                        ItemValue = new tRA_SetItem_DestinationContract { site_id = siteId }
                    });
                }
            }

            // Item operations come first, in page order, followed by deactivations.
            return mergedItemsList;
        }

        /// <summary>
        /// Mirrors the Pantheon-side merge for one RC page. Unmapped RC items become
        /// INSERT_PANTHEON, and mapped items whose Pantheon row was returned become UPDATE_PANTHEON
        /// only when the RC row is strictly newer. Nothing is queued for RC. Pantheon codes are
        /// resolved from rcItemDependencies, going from RC id to Pantheon id to Pantheon code.
        /// </summary>
        private IEnumerable<DataProcessingItem<tRA_SetItem_DestinationContract>> _mergeItemsRcToPa(int siteId, DateTime synchronizationIntervalStartTime, IEnumerable<tRA_SetItem> rcItems, IEnumerable<tRA_SetItem_DestinationContract> pantheonItems, IEnumerable<tRA_SyncDataMapping> dataMap, RcSynchronizationManager.RcItemDependencies rcItemDependencies, RcSynchronizationManager.PantheonItemDependencies paItemDependencies)
        {
            // Keyed by RC id; ToDictionary throws ArgumentException if two mappings share an RC
            // id.
            Dictionary<int, int> raIdToPaIdMap = dataMap.ToDictionary(m => m.local_id, m => m.pantheon_id);
            // Keyed by anQId; duplicate Pantheon ids in the fetched rows make ToDictionary throw
            // ArgumentException.
            Dictionary<int, tRA_SetItem_DestinationContract> paItemIdDataMap = pantheonItems.ToDictionary(s => s.anQId, s => s);

            List<DataProcessingItem<tRA_SetItem_DestinationContract>> mergedItemsList = new List<DataProcessingItem<tRA_SetItem_DestinationContract>>();

            foreach (tRA_SetItem rcItem in rcItems)
            {
                // 0 marks an RC item without a mapping.
                int paItemId = raIdToPaIdMap.ContainsKey(rcItem.product_id) ? raIdToPaIdMap[rcItem.product_id] : 0;
                // paItem is also null when a mapping exists but Pantheon did not return that row.
                tRA_SetItem_DestinationContract paItem = (paItemId == 0 || !paItemIdDataMap.ContainsKey(paItemId)) ? null : paItemIdDataMap[paItemId];

                // A mapped RC item whose Pantheon row is missing fails both tests and is skipped,
                // so it is neither inserted nor updated. An unmapped item is queued as
                // INSERT_PANTHEON with PantheonId and anQId 0. Its values come from the RC row:
                // is_active "Y" becomes "T", otherwise "F", and anVat is the factor times 100, or
                // 0 when null.
                if (paItemId == 0 || paItem != null)
                {
                    //Nov Pantheon ili PMS set item

                    if (paItem == null)
                    {
                        //RC Jedinica mere Id
                        int paUnitId = rcItemDependencies.MeasurementUnitRcToPaIdMap[rcItem.measure_id];
                        //RC kategorija stavke Id
                        int paCategoryId = rcItemDependencies.ItemCategoriesRcToPaIdMap[rcItem.product_category_id];
                        //RC tip stavke Id
                        int paTypeId = rcItemDependencies.ItemTypesRcToPaIdMap[rcItem.setItemType_id.Value];
                        //RC poreska grupa Id
                        float? rcTaxGroupFactor = rcItemDependencies.ItemTaxesRcIdToRcDataMap[rcItem.tax_group_id].factor;
                        //RC kod poreske grupe 
                        string paTaxCode = rcItemDependencies.ItemTaxesRcIdToPaCodeMap[rcItem.tax_group_id];

                        //PA jedinica mere kod
                        string paUnitCode = rcItemDependencies.MeasurementUnitsPaIdToPaCodeMap[paUnitId];
                        //PA kategorija stavke kod
                        string paCategoryCode = rcItemDependencies.ItemCategoriesPaIdToPaCodeMap[paCategoryId];
                        //PA tip stavke kod
                        string paTypeCode = rcItemDependencies.ItemTypesPaIdToPaCodeMap[paTypeId];

                        //novi pantheon set item u destination

                        mergedItemsList.Add(new DataProcessingItem<tRA_SetItem_DestinationContract>
                        {
                            OperationType = ProcessingOperationType.INSERT_PANTHEON,
                            RcId = rcItem.product_id,
                            PantheonId = 0,
                            ItemValue = new tRA_SetItem_DestinationContract()
                            {
                                PantheonId = 0,
                                RcId = rcItem.product_id,
                                system_version_uts = rcItem.system_version_uts,
                                code = rcItem.code,

                                anprice = (decimal)rcItem.price_with_tax,
                                default_quantity = rcItem.default_quantity,
                                is_active = (rcItem.is_active == "Y" ? "T" : "F"),
                                is_for_sale = rcItem.is_for_sale,
                                is_scale = rcItem.is_scale,
                                is_whole = rcItem.is_whole,
                                min_stock = rcItem.min_stock,
                                price = rcItem.price,
                                name = rcItem.name,
                                picture_id = null,
                                price_commission = rcItem.price_commission,
                                price_fee = rcItem.price_fee,
                                price_with_tax = rcItem.price_with_tax,
                                setItemtype_id = rcItem.setItemType_id,
                                site_id = siteId,
                                anQId = 0,
                                upc_code = rcItem.upc_code,
                                anVat = rcTaxGroupFactor == null ? 0 : (decimal)rcTaxGroupFactor.Value * 100,
                                acVatCode = paTaxCode,
                                tHE_SetItem_acClassif = paCategoryCode,
                                tHE_SetItem_acSetOfItem = paTypeCode,
                                tHE_SetItem_acUm = paUnitCode,
                                PaCategoryId = paCategoryId,
                                PaMeasurementUnitId = paUnitId,
                                PaTypeId = paTypeId
                            }
                        });
                    }
                    else
                    {
                        //azuriranje setitem u Pantheon-u
                        if (rcItem.system_version_uts != paItem.system_version_uts && rcItem.system_version_uts > paItem.system_version_uts)
                        {       
                            // Reached only when the RC timestamp is strictly later at full
                            // precision. A null Pantheon timestamp makes the lifted comparison
                            // false, so nothing is queued. Example: RC 10:00:00.900 against
                            // Pantheon 10:00:00.400 queues an update here, although the
                            // Pantheon-side merge treats the same pair as equal.
                            int paUnitId = rcItemDependencies.MeasurementUnitRcToPaIdMap[rcItem.measure_id];
                            //RC kategorija stavke
                            int paCategoryId = rcItemDependencies.ItemCategoriesRcToPaIdMap[rcItem.product_category_id];
                            //RC tip stavke
                            int paTypeId = rcItemDependencies.ItemTypesRcToPaIdMap[rcItem.setItemType_id.Value];
                            //RC poreska grupa
                            float? rcTaxGroupFactor = rcItemDependencies.ItemTaxesRcIdToRcDataMap[rcItem.tax_group_id].factor;
                            //RC kod poreske grupe 
                            string paTaxCode = rcItemDependencies.ItemTaxesRcIdToPaCodeMap[rcItem.tax_group_id];

                            //PA jedinica mere kod
                            string paUnitCode = rcItemDependencies.MeasurementUnitsPaIdToPaCodeMap[paUnitId];
                            //PA kategorija stavke kod
                            string paCategoryCode = rcItemDependencies.ItemCategoriesPaIdToPaCodeMap[paCategoryId];
                            //PA tip stavke kod
                            string paTypeCode = rcItemDependencies.ItemTypesPaIdToPaCodeMap[paTypeId];

                            // PantheonId on the wrapper comes from the mapping and anQId in the
                            // value from the fetched row; both name the same Pantheon item, since
                            // the row was found by that id.
                            mergedItemsList.Add(new DataProcessingItem<tRA_SetItem_DestinationContract>
                            {
                                OperationType = ProcessingOperationType.UPDATE_PANTHEON,
                                RcId = rcItem.product_id,
                                PantheonId = paItemId,
                                ItemValue = new tRA_SetItem_DestinationContract()
                                {
                                    PantheonId = paItem.anQId,
                                    RcId = rcItem.product_id,
                                    system_version_uts = rcItem.system_version_uts,
                                    code = rcItem.code,

                                    anprice = (decimal)rcItem.price_with_tax,
                                    default_quantity = rcItem.default_quantity,
                                    is_active = (rcItem.is_active == "Y" ? "T" : "F"),
                                    is_for_sale = rcItem.is_for_sale,
                                    is_scale = rcItem.is_scale,
                                    is_whole = rcItem.is_whole,
                                    min_stock = rcItem.min_stock,
                                    price = rcItem.price,
                                    name = rcItem.name,
                                    picture_id = null,
                                    price_commission = rcItem.price_commission,
                                    price_fee = rcItem.price_fee,
                                    price_with_tax = rcItem.price_with_tax,
                                    setItemtype_id = rcItem.setItemType_id,
                                    site_id = siteId,
                                    anQId = paItem.anQId,
                                    upc_code = rcItem.upc_code,
                                    anVat = rcTaxGroupFactor == null ? 0 : (decimal)rcTaxGroupFactor.Value * 100,
                                    acVatCode = paTaxCode,
                                    tHE_SetItem_acClassif = paCategoryCode,
                                    tHE_SetItem_acSetOfItem = paTypeCode,
                                    tHE_SetItem_acUm = paUnitCode,
                                    PaCategoryId = paCategoryId,
                                    PaMeasurementUnitId = paUnitId,
                                    PaTypeId = paTypeId
                                }
                            });
                        }
                    }
                }
            }

            // Holds at most one entry per RC item of the page.
            return mergedItemsList;
        }





        /// <summary>
        /// Links RC items that have no mapping to Pantheon items with the same code, ignoring
        /// trailing spaces. RC codes go out in batches of CODE_ID_MAP_BATCH_SIZE. If any Pantheon
        /// id returned for a batch already has a mapping, the method throws
        /// InvalidOperationException. All new mappings are inserted in one call at the end, so that
        /// throw also discards the mappings gathered from earlier batches.
        /// </summary>
        private async Task _initializeItemsDataMap(string rcConnectionString, string pantheonConnectionString, int masterSiteId, int localSiteId, DateTime to, int build, int revision)
        {

            // A fixed start date means every unmapped RC item up to `to` is considered, not only
            // those in the current sync window.
            DateTime from = new DateTime(1990, 1, 1);  // jer se prilikom transfera iz RC-a u PA ne zove validacija koja inicijalizuje mape za Pantheon stavke
            // A separate repository built from the RC connection string and both site ids,
            // independent of the rcDataMappingManager field.
            RcDataMappingRepository dataMapRepository = new RcDataMappingRepository(rcConnectionString, localSiteId, masterSiteId);
            // Each entry gives an RC row id and its code for the items concept.
            IEnumerable<RowIdCodeData> unmappedRcData = await dataMapRepository.GetUnmappedConceptRowIdCodes(Concepts.ITEMS_KEY, from, to);
            // Codes are sent as stored in RC, trailing spaces included; the matching below trims
            // both sides.
            List<string> unmappedRcCodes = unmappedRcData.Select(ud => ud.Code).ToList();

            List<tRA_SyncDataMapping> mappingToInsert = new List<tRA_SyncDataMapping>();

            PantheonEncryptor encryptor = PantheonEncryptor.GenerateEncryptor();
            string encryptedPantheonConnectionString = encryptor.Encrypt(pantheonConnectionString);

            //podela na batch size-ove da se ne prosledjuje previse podataka u http request
            IEnumerable<IEnumerable<string>> unmappedRcCodesBatches = unmappedRcCodes.Batch(this.CODE_ID_MAP_BATCH_SIZE);

            foreach (IEnumerable<string> unmappedRcCodesBatch in unmappedRcCodesBatches)
            {
                //dohvatanje mapa svih nemapiranih Pantheon primary kljuceva koji imaju odgovarajuca katz codevima (primarnim kljucevima Rc-a)
                IEnumerable<RowIdCodeData> unmappedPaData = await apiClient.GetItemsMapByCodes(encryptedPantheonConnectionString, masterSiteId, build, revision, unmappedRcCodesBatch);

                // Keys are trimmed so "ABC  " and "ABC" match. Two returned codes that are equal
                // after trimming make ToDictionary throw ArgumentException, which process does not
                // catch.
                Dictionary<string, int> unmappedPaDataDict = unmappedPaData.ToDictionary(up => up.Code.TrimEnd(), up => up.Id);
                // Pantheon ids found for this batch, checked against existing mappings before any
                // pairing.
                int[] unmappedPaIds = unmappedPaDataDict.Values.ToArray();

                //error ako postoje mapirani id-jevi za dohvaceni sirov pantheonskih id-eva
                if (unmappedPaIds.Any())
                {
                    //biti jako oprezan ovde jer direknto radi sa sirvim IDjevima bez i jednog relevantnog WHERE uslova -- izaslet iz specificnosti konkretne zavisnosti
                    if ((await dataMapRepository.GetDataMappingForTable("tRA_SetItem", null, unmappedPaIds)).Any())
                    {
                        // A returned Pantheon id that already has a mapping means a code would
                        // pair with a Pantheon row already in use. process catches this exception,
                        // logs it and returns -1.
                        throw new InvalidOperationException("Error: Possible key colision while mapping subjects.");
                    }
                }

                //pretvaranje dohvacenih setitem podataka u maping za ubacivanje
                foreach (var rco in unmappedRcData)
                {
                    // Scans all unmapped RC rows, not only this batch's codes. Rows whose codes
                    // belong to other batches miss the dictionary here and are paired when their
                    // own batch is processed.
                    var trimmedCode = rco.Code.TrimEnd();
                    if (!unmappedPaDataDict.ContainsKey(trimmedCode))//ako priluikom kreiranja unmappovanih mapa, drugi serviii inseruju stavku u bazu
                        continue;

                    // Pairs the RC row id with the Pantheon id found for its trimmed code.
                    mappingToInsert.Add(new tRA_SyncDataMapping
                    {
                        local_id = rco.Id,
                        pantheon_id = unmappedPaDataDict[trimmedCode],
                        table_name = Items.TableName
                    });
                }

            }

            //Beleženje tih mapiranja u bazu
            if (mappingToInsert.Any())
            {
                // A single insert for all batches, reached only if no batch threw.
                await dataMapRepository.InsertDataMapping(mappingToInsert);
            }

        }
    }
}
