/*
 * Synchronizes payment methods in both directions between Pantheon, reached through the API
 * client, and the RC database, using a mapping table that pairs RC row ids with Pantheon ids. The
 * entry point first pairs still-unmapped RC rows with Pantheon rows that have the same trimmed,
 * lower-cased code. It then runs a Pantheon-to-RC pass followed by an RC-to-Pantheon pass. Each
 * pass pages through records changed between the last sync time and the current time, loads the
 * counterpart rows through the mapping, and lets a merge method pick an operation per record by
 * comparing system_version_uts. Failures are written to the sync error log or returned as response
 * codes; a successful result counts only rows written on the RC side.
 */
using Encryption;
using MoreLinq;
using PantheonApi.Common;
using static PantheonApi.Common.SynchronizationConcepts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.DbModels.RC.Master;
using PantheonApi.Data.Repositories.RcRepositories;
using PantheonApi.Data.Repositories.RcRepositories.Master;
using PantheonApi.RaClientServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.RC.Processors
{
    /// <summary>
    /// Holds the repositories, API client and batch sizes shared by every method; process is the
    /// only public entry point and runs the whole sync for one site pair.
    /// </summary>
    public class PaymentMethodProcessor
    {
        /// <summary>
        /// Page size for both passes: each page request skips the rows already handled and takes
        /// this many more, until a request returns no usable rows.
        /// </summary>
        private static readonly int PAYMENT_METHODS_BATCH_SIZE = 1000;
        /// <summary>
        /// Number of RC codes sent per Pantheon lookup when building the initial code-based
        /// mapping; the caller supplies it and it must be positive for MoreLinq's Batch to split
        /// the list.
        /// </summary>
        private readonly int CODE_ID_MAP_BATCH_SIZE;

        /// <summary>
        /// Used here only for writing sync error log entries, both for the mapping failure and for
        /// transfer errors.
        /// </summary>
        RcMasterRepository _rcMasterRepository;
        /// <summary>
        /// Every Pantheon read and write in this class goes through this client, and it always
        /// receives the encrypted connection string.
        /// </summary>
        RcApiClient apiClient;
        /// <summary>
        /// Mapping repository used by both sync passes; the initial mapping step creates its own
        /// repository from the RC connection string and site ids instead.
        /// </summary>
        RcDataMappingRepository rcDataMappingManager;

        public PaymentMethodProcessor(RcMasterRepository rcMasterRepository,
            RcApiClient apiClient, RcDataMappingRepository rcDataMappingManager, int CODE_ID_MAP_BATCH_SIZE)
        {
            _rcMasterRepository = rcMasterRepository;
            this.apiClient = apiClient;
            this.rcDataMappingManager = rcDataMappingManager;
            this.CODE_ID_MAP_BATCH_SIZE = CODE_ID_MAP_BATCH_SIZE;
        }

        /// <summary>
        /// Runs the mapping step and then the two-pass sync. Only an InvalidOperationException from
        /// the mapping step is caught: it is logged as a DATAMAP_PAYMENTMETHODS error and -1 is
        /// returned without syncing. Other exceptions, including any thrown during the sync itself,
        /// reach the caller. Otherwise the result is either the number of RC rows written or the
        /// ResponseCodes value of the first step that failed.
        /// </summary>
        public async Task<int> process(int masterSiteId, int localSiteId, DateTime lastSynchronizationTime,
            DateTime currentTime, vRA_LastSyncStatus lastSyncStatus,
            string pantheonConnectionString, string rcConnectionString)
        {
            try
            {
                // Mapping must come first: the RC-to-Pantheon merge treats any unmapped RC row as
                // new. Without this step, a row that already exists in Pantheon under the same
                // code would be inserted there a second time.
                await _initializePaymentMethodsDataMap(rcConnectionString, pantheonConnectionString, masterSiteId, localSiteId, currentTime);
            } catch (InvalidOperationException i)
            {
               // The failure is logged before returning, so it is recorded even though the sync is
               // skipped. The entry text combines the site id with the exception's source, message
               // and stack trace.
               await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId,
                    ErrorDataType.DATAMAP_PAYMENTMETHODS, "Data mapping failed.",null,"SiteID: "+masterSiteId+"\n\n SOURCE:"+i.Source+"\n\n MESSAGE:"+i.Message+"\n\n STACKTRACE:"+i.StackTrace);

                return -1;
            }


            return await _syncPaymentMethodsAsync(masterSiteId, localSiteId, lastSynchronizationTime, currentTime,
                lastSyncStatus, pantheonConnectionString, rcConnectionString);
        }

        private async Task<int> _syncPaymentMethodsAsync(int masterSiteId, int localSiteId, DateTime lastSynchronizationTime,
            DateTime currentTime, vRA_LastSyncStatus lastSyncStatus,
            string pantheonConnectionString, string rcConnectionString)
        {
            // The connection string is encrypted once here, and that encrypted form is passed to
            // every API call in both passes.
            PantheonEncryptor pe = PantheonEncryptor.GenerateEncryptor();
            string encryptedPantheonConnectionString = pe.Encrypt(pantheonConnectionString);

            // first do P -> A
            RcPaymentMethodManager rcPaymentMethodManager = new RcPaymentMethodManager();
            // Counts only rows inserted, updated or deleted in RC; transfers to Pantheon never add
            // to it.
            int totalNumberOfAffectedPaymentMethods = 0;

            int skip = 0;
            int take = PAYMENT_METHODS_BATCH_SIZE;

            // Primary-key changes for the whole interval are fetched once, before paging starts,
            // and reused by every page of both passes.
            PrimaryKeyStringChangesData primaryKeyChanges =
                    await apiClient.GetPaymentMethodPrimaryKeyStringChanges(encryptedPantheonConnectionString,
                    masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, lastSynchronizationTime, currentTime);

            // First page of Pantheon payment methods changed in the interval; the loop's last step
            // repeats this call with a growing skip to fetch later pages.
            tRA_PaymentMethodsWithDeletes_DestinationContract pantheonPaymentMethodsBatch =
                await apiClient.GetPaymentMethods(encryptedPantheonConnectionString,
                masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, lastSynchronizationTime, currentTime, skip, take, true);

            // In case payment method is null, that should not be considered a part of any other operation
            pantheonPaymentMethodsBatch.PaymentMethods = pantheonPaymentMethodsBatch.PaymentMethods.Where(pm => !String.IsNullOrWhiteSpace(pm.code)).ToList();

            // The loop ends at the first page that has no payment method with a non-blank code
            // after filtering.
            while (pantheonPaymentMethodsBatch.PaymentMethods.Any())
            {
                // --START- P>A

                // Code changes are available in modified data and merge logic is independent of pk changes
                // Just get the info here to avoid complexity
                Dictionary<int, CodeChanges> changedIdsDict = primaryKeyChanges.ChangedKeys.ToDictionary(keyChange => keyChange.anQId, keyChange => keyChange);
                // Deleted Pantheon ids as a set. Like the changed-key lookup above it, this is
                // rebuilt from the same fetched data on every page, and ToDictionary throws
                // ArgumentException if an id repeats in the list.
                Dictionary<int, bool> deletedIdsDict = primaryKeyChanges.DeletedAnQIds.ToDictionary(id => id, id => true);

                // Ids used for the mapping lookup: the anQIds of this page plus all deleted ids
                // from the key-change data.
                List<int> pantheonModifiedIds = pantheonPaymentMethodsBatch.PaymentMethods.Select(pm => pm.anQId).ToList();
                pantheonModifiedIds.AddRange(deletedIdsDict.Keys);

                // Get the data mapping to resolve the changes in pantheon
                IEnumerable<tRA_SyncDataMapping> dataMap = await rcDataMappingManager.
                    GetDataMappingForTable("tRA_SetPayMet", null, pantheonModifiedIds.ToArray());



                // Get RC payment methods via RC ids
                int[] rcIds = dataMap.Select(map => map.local_id).ToArray();
                // RC rows are fetched by the local ids taken from the mapping, so only mapped
                // Pantheon rows get an RC counterpart. A null result stops the whole sync with
                // DESTINATION_READ_FAILED.
                IEnumerable<tRA_SetPayMet> rcPaymentMethods = await rcPaymentMethodManager.GetPaymentMethodsBIdsAsync(rcConnectionString, rcIds);
                if (rcPaymentMethods == null)
                {
                    return ResponseCodes.DESTINATION_READ_FAILED;
                }

                // compare RC to PA

                IEnumerable<DataProcessingItem<tRA_SetPayMet_DestinationContract>> processableItems =
                    _mergePaymentMethodsPaToRc(lastSynchronizationTime, rcPaymentMethods,
                        pantheonPaymentMethodsBatch.PaymentMethods, deletedIdsDict, changedIdsDict, dataMap);

                // One list per operation type. The switch below fills them so that each type is
                // written in a single grouped call per page.
                List<tHE_SetPayMet_DestinationContract> pantheonPaymentMethodsToUpdate = new List<tHE_SetPayMet_DestinationContract>();
                List<tRA_SetPayMet_DestinationContract> rcPaymentMethodsToUpdate = new List<tRA_SetPayMet_DestinationContract>();
                List<tRA_SetPayMet_DestinationContract> rcPaymentMethodsToInsert = new List<tRA_SetPayMet_DestinationContract>();
                List<tRA_SetPayMet_DestinationContract> rcPaymentMethodsToDelete = new List<tRA_SetPayMet_DestinationContract>();

                // Each branch copies the wrapper's RcId and PantheonId onto ItemValue before
                // queueing it, so the contract carries the ids the merge chose. Operation types
                // not listed in the switch are ignored.
                foreach (DataProcessingItem<tRA_SetPayMet_DestinationContract> processableItem in processableItems)
                {
                    switch (processableItem.OperationType)
                    {
                        case ProcessingOperationType.INSERT_RC:
                            // For inserts the merge supplies RcId 0, because the RC row does not
                            // exist yet.
                            processableItem.ItemValue.RcId = processableItem.RcId;
                            processableItem.ItemValue.PantheonId = processableItem.PantheonId;
                            rcPaymentMethodsToInsert.Add(processableItem.ItemValue);
                            break;
                        case ProcessingOperationType.UPDATE_RC:
                            processableItem.ItemValue.RcId = processableItem.RcId;
                            processableItem.ItemValue.PantheonId = processableItem.PantheonId;
                            rcPaymentMethodsToUpdate.Add(processableItem.ItemValue);
                            break;
                        case ProcessingOperationType.DELETE_RC:
                            processableItem.ItemValue.RcId = processableItem.RcId;
                            processableItem.ItemValue.PantheonId = processableItem.PantheonId;
                            rcPaymentMethodsToDelete.Add(processableItem.ItemValue);
                            break;
                        // For UPDATE_PANTHEON, ItemValue holds RC's values. They are copied into a
                        // Pantheon contract with both ReferredId and RcId set to the RC id and
                        // PantheonId set to the mapped Pantheon id.
                        case ProcessingOperationType.UPDATE_PANTHEON:
                            processableItem.ItemValue.RcId = processableItem.RcId;
                            processableItem.ItemValue.PantheonId = processableItem.PantheonId;

                            tHE_SetPayMet_DestinationContract pantheonPM = new tHE_SetPayMet_DestinationContract
                            {
                                PantheonId = processableItem.PantheonId,
                                ReferredId = processableItem.RcId, 
                                RcId = processableItem.RcId,
                                system_version_uts = processableItem.ItemValue.system_version_uts,
                                code = processableItem.ItemValue.code,
                                name = processableItem.ItemValue.name,
                                payment_method = processableItem.ItemValue.payment_method
                            };
                            pantheonPaymentMethodsToUpdate.Add(pantheonPM);
                            break;
                    }
                }

                // 1. Insert RC payment methods
                if (rcPaymentMethodsToInsert.Any())
                {
                    // Call managers
                    int numberOfInsertedPaymentMethods =
                        await rcPaymentMethodManager.InsertPaymentMethodsAsync(rcConnectionString,
                            localSiteId, currentTime, rcPaymentMethodsToInsert);

                    // A negative count from the manager signals failure and stops the sync with
                    // INSERT_FAILED. The updates, deletes and Pantheon transfer of this page then
                    // do not run.
                    if (numberOfInsertedPaymentMethods < 0)
                    {
                        return ResponseCodes.INSERT_FAILED;
                    }
                    totalNumberOfAffectedPaymentMethods += numberOfInsertedPaymentMethods;
                }

                // 2. Update RC payment methods
                if (rcPaymentMethodsToUpdate.Any())
                {

                    // Call managers
                    int numberOfUpdatedPaymentMethods =
                        await rcPaymentMethodManager.UpdatePaymentMethodsAsync(rcConnectionString,
                            localSiteId, currentTime, rcPaymentMethodsToUpdate);

                    // A negative count stops the sync with UPDATE_FAILED, so the deletes and the
                    // Pantheon transfer of this page are skipped.
                    if (numberOfUpdatedPaymentMethods < 0)
                    {
                        return ResponseCodes.UPDATE_FAILED;
                    }
                    totalNumberOfAffectedPaymentMethods += numberOfUpdatedPaymentMethods;
                }

                // 3. Delete RC payment methods
                if (rcPaymentMethodsToDelete.Any())
                {
                    // Call managers
                    int numberOfDeletedPaymentMethods =
                        await rcPaymentMethodManager.DeletePaymentMethodsAsync(rcConnectionString,
                            localSiteId, currentTime, rcPaymentMethodsToDelete);
                    totalNumberOfAffectedPaymentMethods += numberOfDeletedPaymentMethods;
                }

                // Rows whose RC copy is newer are pushed back to Pantheon. The insert list is
                // empty because this pass only updates Pantheon rows that already exist.
                if (pantheonPaymentMethodsToUpdate.Any())
                {
                    // 3.1. Transfer updated PA payment methods
                    DataTransferResponse transferResponse =
                    await apiClient.TransferPaymentMethods(encryptedPantheonConnectionString,
                        masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, new List<tHE_SetPayMet_DestinationContract>(),
                        pantheonPaymentMethodsToUpdate);

                    // Errors are logged as one entry per error key, with that key's messages
                    // joined by commas. The pass then continues with the next page rather than
                    // returning.
                    if (transferResponse.HasAnyErrors)
                    {
                        IEnumerable<tRA_SyncErrorData> updateErrors =
                            transferResponse.Errors.Select(error => new tRA_SyncErrorData
                            {
                                created = currentTime, data = String.Join(",", error.Value.ErrorMessages),
                                message = "Error transferring payment methods.", referred_id = error.Key, site_id = masterSiteId,
                                type = ErrorDataType.TRANSFER_PAYMENTMETHODS.ToString()
                            });
                        // Select is lazy, so the error records are built when the repository
                        // enumerates the sequence.
                        await _rcMasterRepository.InsertMultipleSyncErrorDataLog(updateErrors);
                    }
                }

                // Pages are addressed by offset: with take 1000 the second request uses skip 1000
                // and the third uses skip 2000.
                skip = skip + take;
                pantheonPaymentMethodsBatch =
                                await apiClient.GetPaymentMethods(encryptedPantheonConnectionString,
                                masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, lastSynchronizationTime, currentTime, skip, take, true);

            // Applies the same blank-code filter as for the first page, before the loop condition
            // is checked again.
            pantheonPaymentMethodsBatch.PaymentMethods = pantheonPaymentMethodsBatch.PaymentMethods.Where(pm => !String.IsNullOrWhiteSpace(pm.code)).ToList();


                // ---END P>A
            }

            // Sync RC > PA
            skip = 0;
            // The RC-to-Pantheon pass restarts paging at zero, this time over the RC rows of the
            // local site that changed in the interval.
            take = PAYMENT_METHODS_BATCH_SIZE;

            IEnumerable<tRA_SetPayMet> rcPaymentMethodsBatch =
                await rcPaymentMethodManager.GetPaymentMethodsAsync(rcConnectionString, localSiteId,
                lastSynchronizationTime, currentTime, skip, take);

            // Each page is resolved through the mapping by RC id, and then the mapped Pantheon
            // rows are read by id.
            while (rcPaymentMethodsBatch.Any())
            {
                Dictionary<int, CodeChanges> changedIdsDict = primaryKeyChanges.ChangedKeys.ToDictionary(keyChange => keyChange.anQId, keyChange => keyChange);
                Dictionary<int, bool> deletedIdsDict = primaryKeyChanges.DeletedAnQIds.ToDictionary(id => id, id => true);

                //Get IDs of the refreshed or newly modified payment methods in RC
                int[] rcPaymentMethodIds = rcPaymentMethodsBatch.Select(s => s.payment_type_id).ToArray();

                // Check if they already have mappings 
                IEnumerable<tRA_SyncDataMapping> dataMap = await rcDataMappingManager.
                    GetDataMappingForTable("tRA_SetPayMet", rcPaymentMethodIds, null);

                // Get Pantheon Ids and retrieve payment methods modified in Pantheon
                int[] pantheonPaymentMethodIds = dataMap.Select(map => map.pantheon_id).ToArray();
                // Only mapped Pantheon ids are requested. A null result stops the sync with
                // DESTINATION_READ_FAILED. An empty result still lets the merge run: mapped RC
                // rows are then skipped and unmapped ones become inserts.
                IEnumerable<tRA_SetPayMet_DestinationContract> pantheonPaymentMethods =
                    await apiClient.GetPaymentMethodsByIds(encryptedPantheonConnectionString,
                    masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, pantheonPaymentMethodIds);

                if (pantheonPaymentMethods == null)
                {
                    return ResponseCodes.DESTINATION_READ_FAILED;
                }

                // This merge produces only INSERT_PANTHEON and UPDATE_PANTHEON items, and the
                // switch turns them into Pantheon contracts.
                IEnumerable<DataProcessingItem<tRA_SetPayMet_DestinationContract>> mergedPaymentMethods =
                    _mergePaymentMethodsRcToPa(lastSynchronizationTime,
                    rcPaymentMethodsBatch, pantheonPaymentMethods, dataMap);

                List<tHE_SetPayMet_DestinationContract> pantheonPaymentMethodsToInsert =
                    new List<tHE_SetPayMet_DestinationContract>();
                List<tHE_SetPayMet_DestinationContract> pantheonPaymentMethodsToUpdate =
                    new List<tHE_SetPayMet_DestinationContract>();

                foreach (DataProcessingItem<tRA_SetPayMet_DestinationContract> processableItem in mergedPaymentMethods)
                {
                    switch (processableItem.OperationType)
                    {
                        case ProcessingOperationType.INSERT_PANTHEON:
                            // Insert contracts have no PantheonId, and ReferredId carries the RC
                            // id. The new Pantheon id is learned afterwards from
                            // InsertedRowIdCodes in the transfer response.
                            tHE_SetPayMet_DestinationContract paymentMethodToInsert = new tHE_SetPayMet_DestinationContract
                            {
                                ReferredId = processableItem.RcId,
                                system_version_uts = processableItem.ItemValue.system_version_uts,
                                code = processableItem.ItemValue.code,
                                name = processableItem.ItemValue.name,
                                payment_method = processableItem.ItemValue.payment_method
                            };
                            pantheonPaymentMethodsToInsert.Add(paymentMethodToInsert);
                            break;
                        case ProcessingOperationType.UPDATE_PANTHEON:
                            // Unlike inserts, update contracts carry the mapped PantheonId along
                            // with RC's code, name, payment method and version.
                            tHE_SetPayMet_DestinationContract paymentMethodToUpdate = new tHE_SetPayMet_DestinationContract
                            {
                                ReferredId = processableItem.RcId,
                                system_version_uts = processableItem.ItemValue.system_version_uts,
                                code = processableItem.ItemValue.code,
                                name = processableItem.ItemValue.name,                               
                                payment_method = processableItem.ItemValue.payment_method,
                                PantheonId = processableItem.PantheonId
                            };
                            pantheonPaymentMethodsToUpdate.Add(paymentMethodToUpdate);
                            break;
                    }
                }

                // Inserts and updates go to Pantheon together in one transfer call per page, and
                // the call is skipped when both lists are empty.
                if (pantheonPaymentMethodsToInsert.Any() || pantheonPaymentMethodsToUpdate.Any())
                {
                    DataTransferResponse transferResponse =
                        await apiClient.TransferPaymentMethods(encryptedPantheonConnectionString,
                        masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, pantheonPaymentMethodsToInsert,
                        pantheonPaymentMethodsToUpdate);

                    // When any error is reported, the page is only logged: no mappings are
                    // recorded, even for rows the response lists as inserted.
                    if (transferResponse.HasAnyErrors)
                    {
                        IEnumerable<tRA_SyncErrorData> updateErrors =
                            transferResponse.Errors.Select(error => new tRA_SyncErrorData
                            {
                                created = currentTime,
                                data = String.Join(",", error.Value.ErrorMessages),
                                message = "Error transferring payment methods.",
                                referred_id = error.Key,
                                site_id = masterSiteId,
                                type = ErrorDataType.TRANSFER_PAYMENTMETHODS.ToString()
                            });
                        await _rcMasterRepository.InsertMultipleSyncErrorDataLog(updateErrors);
                    }
                    else
                    {
                        // Mappings are recorded only after a transfer with no errors, pairing each
                        // returned Pantheon id with the RC id of the row that produced it.
                        if (transferResponse.InsertedRowIdCodes.Any())
                        {
                            // Map rowIds from return
                            List<tRA_SyncDataMapping> insertedDataMap = new List<tRA_SyncDataMapping>();
                            foreach (RowIdCodeData rowIdCode in transferResponse.InsertedRowIdCodes)
                            {
                                // The returned code is matched exactly, including case, against
                                // the first merged item with that code, and that item's RcId
                                // becomes local_id. First throws InvalidOperationException if no
                                // item matches, and process does not catch it. Example: the
                                // response has Code "CARD", Id 55, and the item with code "CARD"
                                // has RcId 9, so the mapping is local_id 9 with pantheon_id 55.
                                DataProcessingItem<tRA_SetPayMet_DestinationContract> entry =
                                    mergedPaymentMethods.First(s => s.ItemValue.code == rowIdCode.Code);
                                insertedDataMap.Add(
                                    new tRA_SyncDataMapping
                                    {
                                        local_id = entry.RcId,
                                        pantheon_id = rowIdCode.Id,
                                        table_name = "tRA_SetPayMet"
                                    });
                            }
                            // All mappings from this page are written in one grouped insert.
                            await rcDataMappingManager.InsertDataMapping(insertedDataMap);
                        }
                    }
                }

                // Offset paging as in the first pass: skip grows by take after each page.
                skip = skip + take;
                rcPaymentMethodsBatch =
                    await rcPaymentMethodManager.GetPaymentMethodsAsync(rcConnectionString, localSiteId,
                    lastSynchronizationTime, currentTime, skip, take);
            }

            // Reached only when both passes finish without an early return.
            return totalNumberOfAffectedPaymentMethods;
        }

        /// <summary>
        /// Decides per Pantheon row what to do, using the mapping from anQId to RC id. Unmapped
        /// rows become INSERT_RC. Rows with a newer Pantheon version become UPDATE_RC. Rows whose
        /// RC copy is newer become UPDATE_PANTHEON carrying RC's values, plus an UPDATE_RC with the
        /// Pantheon code when a key change exists for that id and the codes differ. Equal versions
        /// produce no item.
        /// </summary>
        private IEnumerable<DataProcessingItem<tRA_SetPayMet_DestinationContract>>
            _mergePaymentMethodsPaToRc(DateTime synchronizationIntervalStartTime, 
            IEnumerable<tRA_SetPayMet> rcPaymentMethods, 
            IEnumerable<tRA_SetPayMet_DestinationContract> pantheonPaymentMethods,
            Dictionary<int, bool> deletedPantheonPaymentMethods,         
            Dictionary<int, CodeChanges> pkChanges,
            IEnumerable<tRA_SyncDataMapping> dataMap )
        {
            // ToDictionary throws ArgumentException if the mapping lists a Pantheon id twice, so
            // each anQId must map to at most one RC row.
            Dictionary<int, int> pantheonToRcIds =
                 dataMap.ToDictionary(m => m.pantheon_id, m => m.local_id);

            // RC rows are keyed by payment_type_id, which is the local_id side of the mapping; a
            // duplicate id would also throw ArgumentException.
            IDictionary<int, tRA_SetPayMet> pairs =
                rcPaymentMethods.ToDictionary(pm => pm.payment_type_id, pm => pm);

            List<DataProcessingItem<tRA_SetPayMet_DestinationContract>> items =
            new List<DataProcessingItem<tRA_SetPayMet_DestinationContract>>();

            foreach (tRA_SetPayMet_DestinationContract pantheonPaymentMethod in
                                              pantheonPaymentMethods)
            {
                // 0 marks an unmapped Pantheon row, which the checks below treat as having no RC
                // counterpart.
                int RcId =
                    pantheonToRcIds.ContainsKey(pantheonPaymentMethod.anQId) ?
                    pantheonToRcIds[pantheonPaymentMethod.anQId] : 0;

                // Pm is mapped but the RC record is gone: skip it, inserting it again would map the Pantheon id twice
                if (RcId != 0 && !pairs.ContainsKey(RcId))
                {
                    continue;
                }

                // At this point a non-zero RcId is known to be in pairs, so the indexer cannot
                // throw.
                tRA_SetPayMet rcPaymentMethod = RcId == 0 ? null : pairs[RcId];

                // Pm is modified and not present in Local
                // Insert operation (If pm is not found anywhere its a new pm)
                if(rcPaymentMethod == null)
                {
                    items.Add(new DataProcessingItem<tRA_SetPayMet_DestinationContract>()
                        {
                            OperationType = ProcessingOperationType.INSERT_RC,
                            RcId = 0,  // There is no local id and we have to get the data mapping after we insert the record.
                            PantheonId = pantheonPaymentMethod.anQId,
                            ItemValue = pantheonPaymentMethod
                        }
                        );
                    continue;
                }
                // PM modified and local copy is older => do an update
                if (rcPaymentMethod.system_version_uts !=
                 pantheonPaymentMethod.system_version_uts)
                {
                    if(pantheonPaymentMethod.system_version_uts > rcPaymentMethod.system_version_uts)
                    {
                        items.Add(new DataProcessingItem<tRA_SetPayMet_DestinationContract>
                        {
                            OperationType = ProcessingOperationType.UPDATE_RC,
                            RcId = RcId,
                            PantheonId = pantheonPaymentMethod.anQId,
                            ItemValue = pantheonPaymentMethod
                        });

                        if (!(rcPaymentMethod.system_version_uts > synchronizationIntervalStartTime))
                        {
                            continue;
                        }

                    }
                    else // If the pantheon version is time is not updated correctly
                    {
                        // RC is newer here. The item carries RC's code, name, payment method and
                        // version under the Pantheon anQId, so the caller can overwrite the
                        // Pantheon row with them.
                        items.Add(new DataProcessingItem<tRA_SetPayMet_DestinationContract>()
                        {
                            OperationType = ProcessingOperationType.UPDATE_PANTHEON,
                            RcId = RcId,
                            PantheonId = pantheonPaymentMethod.anQId,
                            ItemValue =new tRA_SetPayMet_DestinationContract
                            {
                                system_version_uts = rcPaymentMethod.system_version_uts,
                                code = rcPaymentMethod.code,
                                anQId = pantheonPaymentMethod.anQId,
                                name = rcPaymentMethod.name,
                                payment_method = rcPaymentMethod.payment_method
                            }
                        }
                        );


                        // If a pk change is available and the code differs, propagate the pantheon code to RC
                        if (pkChanges.ContainsKey(pantheonPaymentMethod.anQId) && pantheonPaymentMethod.code.Trim().ToLower() != rcPaymentMethod.code.Trim().ToLower())
                        {
                            // This extra RC update keeps RC's name, method and version and swaps
                            // in only the Pantheon code. It is queued after the Pantheon update
                            // for the same ids. Example: with a key change for that anQId,
                            // Pantheon "GIRO" against RC " giro2 " differ after trimming and
                            // lower-casing, so both items are produced; "GIRO" against " giro "
                            // would produce only the Pantheon update.
                            items.Add(new DataProcessingItem<tRA_SetPayMet_DestinationContract>()
                            {
                                OperationType = ProcessingOperationType.UPDATE_RC,
                                RcId = RcId,
                                PantheonId = pantheonPaymentMethod.anQId,
                                ItemValue = new tRA_SetPayMet_DestinationContract
                                {
                                    system_version_uts = rcPaymentMethod.system_version_uts,
                                    code= pantheonPaymentMethod.code,
                                    anQId = pantheonPaymentMethod.anQId,
                                    name = rcPaymentMethod.name,
                                    PantheonId = pantheonPaymentMethod.PantheonId,
                                    payment_method = rcPaymentMethod.payment_method
                                }
                            }
                            );
                        }
                    }

                }
            }
            // Items follow the order of the Pantheon input, with at most two items per row.
            return items;
        }


        /// <summary>
        /// Mirror of the Pantheon-to-RC merge, driven by RC rows. Unmapped rows become
        /// INSERT_PANTHEON and rows with a newer RC version become UPDATE_PANTHEON. Rows where
        /// Pantheon is newer or equal yield no item. A mapped row whose Pantheon counterpart was
        /// not returned is skipped.
        /// </summary>
        private IEnumerable<DataProcessingItem<tRA_SetPayMet_DestinationContract>>
            _mergePaymentMethodsRcToPa(DateTime synchronizationIntervalStartTime, 
            IEnumerable<tRA_SetPayMet> rcPaymentMethods, 
            IEnumerable<tRA_SetPayMet_DestinationContract> pantheonPaymentMethods,
            IEnumerable<tRA_SyncDataMapping> dataMap )
        {
            // Keyed by RC id. ToDictionary throws ArgumentException if one RC id appears in two
            // mappings.
            Dictionary<int, int> rcToPantheonids =
                 dataMap.ToDictionary(m => m.local_id, m => m.pantheon_id);

            // Pantheon rows are keyed by anQId, the pantheon_id side of the mapping.
            IDictionary<int, tRA_SetPayMet_DestinationContract> pairs =
                pantheonPaymentMethods.ToDictionary(pm => pm.anQId, pm => pm);

            List<DataProcessingItem<tRA_SetPayMet_DestinationContract>> items =
            new List<DataProcessingItem<tRA_SetPayMet_DestinationContract>>();

            foreach (tRA_SetPayMet rcPaymentMethod in
                                              rcPaymentMethods)
            {

                // 0 marks an RC row with no mapping yet.
                int pantheonId =
                    rcToPantheonids.ContainsKey(rcPaymentMethod.payment_type_id) ?
                    rcToPantheonids[rcPaymentMethod.payment_type_id  ] : 0;

                // Pm is mapped but the Pantheon record is gone (deleted in Pantheon): skip it, inserting it again would map the RC id twice
                if (pantheonId != 0 && !pairs.ContainsKey(pantheonId))
                {
                    continue;
                }

                tRA_SetPayMet_DestinationContract pantheonPaymentMethod = pantheonId == 0 ? null: pairs[pantheonId];

                // Pm is modified and not present in Pantheon
                // Insert operation (If pm is not found anywhere its a new pm)
                
                if(pantheonPaymentMethod == null)
                {
                    // anQId and PantheonId are 0 because the Pantheon row does not exist yet. The
                    // caller records the mapping once the transfer returns the new id.
                    items.Add(new DataProcessingItem<tRA_SetPayMet_DestinationContract>()
                        {
                            OperationType = ProcessingOperationType.INSERT_PANTHEON,
                            RcId = rcPaymentMethod.payment_type_id,
                            PantheonId = 0, // There is no pantheon id and we have to get the data mapping after we insert the record.

                            ItemValue = new tRA_SetPayMet_DestinationContract 
                            {
                                system_version_uts = rcPaymentMethod.system_version_uts,
                                code = rcPaymentMethod.code,
                                anQId = 0,
                                name = rcPaymentMethod.name,
                                PantheonId = 0,
                                RcId = rcPaymentMethod.payment_type_id,
                                payment_method = rcPaymentMethod.payment_method
                            }
                        }
                        );
                    continue;
                }
                // PM modified and pantheon copy is older => do an update
                if (rcPaymentMethod.system_version_uts !=
                 pantheonPaymentMethod.system_version_uts)
                {
                    // Example: RC 12:00 against Pantheon 11:00 yields UPDATE_PANTHEON with RC's
                    // values under the mapped Pantheon id; RC 11:00 against Pantheon 12:00 yields
                    // no item.
                    if (rcPaymentMethod.system_version_uts > pantheonPaymentMethod.system_version_uts)
                    {

                        items.Add(new DataProcessingItem<tRA_SetPayMet_DestinationContract>
                        {
                            OperationType = ProcessingOperationType.UPDATE_PANTHEON,
                            RcId = rcPaymentMethod.payment_type_id,
                            PantheonId = pantheonId,
                            ItemValue = new tRA_SetPayMet_DestinationContract()
                            {
                                system_version_uts = rcPaymentMethod.system_version_uts,
                                code = rcPaymentMethod.code,
                                anQId = pantheonId,
                                name=rcPaymentMethod.name,
                                PantheonId = pantheonId,
                                payment_method = rcPaymentMethod.payment_method,
                                RcId = rcPaymentMethod.payment_type_id

                            }
                        }
                        );
                    }
                }
            }
            // At most one item per RC row, in input order.
            return items;
        }


        /// <summary>
        /// Code-keyed merge. It gathers every distinct code from the RC rows, the Pantheon rows and
        /// the deleted codes, drops codes that appear as values in pkChanges, and assigns at most
        /// one operation per remaining code. Items carry no PantheonId, and only some carry an
        /// RcId.
        /// </summary>
        private IEnumerable<DataProcessingItem<tRA_SetPayMet_DestinationContract>>
            _mergePaymentMethods(Dictionary<string, tRA_SetPayMet> rcPaymentMethodsDict,
            Dictionary<string, tRA_SetPayMet_DestinationContract> pantheonPaymentMethodsDict,
            Dictionary<string, bool> deletedPantheonPaymentMethodCodesDict,
            Dictionary<string, string> pkChanges)
        {
            // Codes that are targets of key changes are excluded entirely, so rows under those
            // codes get no item from this method.
            List<string> codesInvolvedInPkChanges = pkChanges.Values.ToList();

            Dictionary<string, DataProcessingItem<tRA_SetPayMet_DestinationContract>> items =
                new Dictionary<string, DataProcessingItem<tRA_SetPayMet_DestinationContract>>();

            // A code present in several inputs is added more than once here. Distinct below
            // collapses it, so each code is visited once and items.Add never meets an existing
            // key.
            List<string> uniqueItemCodes = rcPaymentMethodsDict.Keys.ToList();
            uniqueItemCodes.AddRange(pantheonPaymentMethodsDict.Keys);
            uniqueItemCodes.AddRange(deletedPantheonPaymentMethodCodesDict.Keys);

            List<string> itemCodesWithNoPkChanges =
                uniqueItemCodes.Distinct().Except(codesInvolvedInPkChanges).ToList();

            // For a code in RC: if it is also in Pantheon, the newer side wins; if it was deleted
            // in Pantheon, DELETE_RC; otherwise INSERT_PANTHEON. For a code not in RC: a pkChanges
            // key gives UPDATE_RC, otherwise a Pantheon-only code gives INSERT_RC. A code that is
            // only in the deleted set yields no item.
            foreach (string paymentCode in itemCodesWithNoPkChanges)
            {
                // key is in RC
                if (rcPaymentMethodsDict.ContainsKey(paymentCode))
                {
                    // Example: Pantheon version 09:00 against RC 09:30 gives UPDATE_PANTHEON with
                    // RC's values; equal versions match neither branch and produce no item.
                    if (pantheonPaymentMethodsDict.ContainsKey(paymentCode))
                    {
                        // key exists in rc and pantheon
                        // check the versions
                        if (pantheonPaymentMethodsDict[paymentCode].system_version_uts <
                            rcPaymentMethodsDict[paymentCode].system_version_uts)
                        {
                            tRA_SetPayMet rcItem = rcPaymentMethodsDict[paymentCode];
                            // rc version is the latest. Update the pantheon item
                            items[paymentCode] = new DataProcessingItem<tRA_SetPayMet_DestinationContract>
                            {
                                OperationType = ProcessingOperationType.UPDATE_PANTHEON,
                                RcId = rcItem.payment_type_id,
                                ItemValue = new tRA_SetPayMet_DestinationContract
                                {
                                    system_version_uts = rcItem.system_version_uts,
                                    code = rcItem.code,
                                    name = rcItem.name,
                                    payment_method = rcItem.payment_method
                                }
                            };
                        }
                        else if (pantheonPaymentMethodsDict[paymentCode].system_version_uts >
                            rcPaymentMethodsDict[paymentCode].system_version_uts)
                        {
                            // pantheon version is the latest. Update the rc item
                            items.Add(paymentCode, new DataProcessingItem<tRA_SetPayMet_DestinationContract>
                            {
                                OperationType = ProcessingOperationType.UPDATE_RC,
                                ItemValue = pantheonPaymentMethodsDict[paymentCode]
                            });
                        }
                    }
                    else if (deletedPantheonPaymentMethodCodesDict.ContainsKey(paymentCode))
                    {
                        // Key has been deleted from pantheon
                        // delete from RC
                        items.Add(paymentCode, new DataProcessingItem<tRA_SetPayMet_DestinationContract>
                        {
                            OperationType = ProcessingOperationType.DELETE_RC,
                            ItemValue = new tRA_SetPayMet_DestinationContract
                            {
                                code = paymentCode
                            }
                        });
                    }
                    else
                    {
                        // Key is new in RC
                        // Copy to pantheon
                        tRA_SetPayMet rcItem = rcPaymentMethodsDict[paymentCode];

                        // The insert item copies only version, code, name and payment method from
                        // the RC row, plus its RcId on the wrapper.
                        items.Add(paymentCode, new DataProcessingItem<tRA_SetPayMet_DestinationContract>
                        {
                            OperationType = ProcessingOperationType.INSERT_PANTHEON,
                            RcId = rcItem.payment_type_id,
                            ItemValue = new tRA_SetPayMet_DestinationContract
                            {
                                system_version_uts = rcItem.system_version_uts,

                                code = rcItem.code,
                                name = rcItem.name,
                                payment_method = rcItem.payment_method
                            }
                        });
                    }
                }
                else if (pkChanges.ContainsKey(paymentCode))
                {
                    // Modified key in Pantheon
                    // modify to RC
                    items.Add(paymentCode, new DataProcessingItem<tRA_SetPayMet_DestinationContract>
                    {
                        OperationType = ProcessingOperationType.UPDATE_RC,
                        ItemValue = pantheonPaymentMethodsDict[paymentCode]
                    });
                }
                else if (pantheonPaymentMethodsDict.ContainsKey(paymentCode))
                {
                    // Key is new in pantheon
                    // insert to RC   
                    items.Add(paymentCode, new DataProcessingItem<tRA_SetPayMet_DestinationContract>
                    {
                        OperationType = ProcessingOperationType.INSERT_RC,
                        ItemValue = pantheonPaymentMethodsDict[paymentCode]
                    });
                }
            }

            // Dictionary enumeration order is unspecified, so callers get the items in no
            // guaranteed order.
            return items.Values;
        }


        /// <summary>
        /// Pairs RC payment methods that have no mapping with Pantheon rows of the same code,
        /// compared after trimming and lower-casing. Codes are sent to Pantheon in chunks of
        /// CODE_ID_MAP_BATCH_SIZE, and the matches are inserted in one call after all chunks. If a
        /// returned Pantheon id is already mapped, InvalidOperationException is thrown before
        /// anything is inserted. build and revision default to 0, and process passes neither.
        /// </summary>
        private async Task _initializePaymentMethodsDataMap(string rcConnectionString, string pantheonConnectionString,
            int masterSiteId, int localSiteId, DateTime to, int build=0, int revision=0)
        {
            // The range starts at this fixed early date instead of the last sync time, so older
            // unmapped rows are included too.
            DateTime from = new DateTime(1990, 1, 1);
            // A repository scoped to this RC connection and these site ids, separate from the
            // injected mapping repository.
            RcDataMappingRepository dataMapRepository = new RcDataMappingRepository(rcConnectionString, localSiteId, masterSiteId);

            IEnumerable<RowIdCodeData> unmappedRcData =
                await dataMapRepository.GetUnmappedConceptRowIdCodes(Concepts.PaymentMethods, from, to);

                // Codes are sent to Pantheon as RC stores them; normalization happens only when
                // building the lookup and when matching below.
                List<string> rcCodes =
                        unmappedRcData.Select(ud => ud.Code).ToList();

                List<tRA_SyncDataMapping> mappingToInsert = new List<tRA_SyncDataMapping>();

                // Call API to get Pantheon row ids.
                // Need to batch the id's and send as they are too many in numbers
                // search the data mapping table for those id
                // If exists => Something is wrong
                // Create data mapping symlink
                PantheonEncryptor pe = PantheonEncryptor.GenerateEncryptor();
                string encryptedPantheonConnectionString = pe.Encrypt(pantheonConnectionString);

                // Example: 2,500 codes with a batch size of 1000 give three requests of 1000, 1000
                // and 500 codes.
                var reqParamBatches = rcCodes.Batch(CODE_ID_MAP_BATCH_SIZE);
                foreach (var batch in reqParamBatches)
                {
                    IEnumerable<RowIdCodeData> unmappedPaData =
                        await apiClient.GetPaymentMethodsMapByCodes(encryptedPantheonConnectionString, masterSiteId, build, revision, batch);

                // Keys are trimmed and lower-cased, so " Cash" in RC and "CASH" in Pantheon match.
                // ToDictionary throws ArgumentException if two returned codes normalize to the
                // same key, and process does not catch that exception type.
                Dictionary<string, int> unmappedPaDataDict = unmappedPaData.ToDictionary(
                    up => up.Code.Trim().ToLower(), up => up.Id);

                int[] rowIds = unmappedPaDataDict.Values.ToArray();
                if (rowIds.Any())
                {
                    // An existing mapping for any of these Pantheon ids means the id is already
                    // paired with another RC row. The whole step then aborts, and because
                    // insertion waits until after the loop, matches from earlier batches are
                    // dropped as well.
                    if ((await dataMapRepository.GetDataMappingForTable("tRA_SetPayMet", null, rowIds)).Any())
                    {
                        throw new InvalidOperationException("Error: Possible key colision while mapping subjects.");
                    }
                }

                // Every unmapped RC row is checked against this batch's lookup, so each row is
                // matched in the batch that carried its code. Example: RC row 12 with code " Cash
                // " normalizes to "cash"; if Pantheon returned "CASH" with Id 40, the mapping of
                // local 12 to Pantheon 40 is queued. RC rows with no match stay unmapped.
                foreach (RowIdCodeData ud in unmappedRcData)
                {
                    string code = ud.Code.Trim().ToLower();
                    if (unmappedPaDataDict.ContainsKey(code))
                    {
                        mappingToInsert.Add(new tRA_SyncDataMapping
                        {
                            local_id = ud.Id,
                            pantheon_id = unmappedPaDataDict[code],
                            table_name = SynchronizationConcepts.PaymentMethods.TableName
                        });
                    }
                }
            }

            // Skipped when nothing matched, so no empty insert is issued.
            if (mappingToInsert.Any())
            {
                await dataMapRepository.InsertDataMapping(mappingToInsert);
            }
        }
    }
}
