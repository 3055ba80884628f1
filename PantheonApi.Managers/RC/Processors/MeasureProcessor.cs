/*
 * Synchronizes measurement units both ways between Pantheon and the RC database. Pantheon is
 * reached through RcApiClient with an encrypted connection string, and RC through RcItemManager.
 * tRA_SyncDataMapping rows under "tRA_SetUM" pair Pantheon anQId values with RC measure_id values.
 * process first pairs unmapped RC units with Pantheon units of the same trimmed, lower-cased code,
 * and runs the sync only if that pairing does not throw InvalidOperationException. The sync pages
 * Pantheon units into RC, then pages RC units into Pantheon, and in each pass a comparison of
 * system_version_uts picks which side's data is written.
 */
namespace PantheonApi.Managers.RC.Processors {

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

    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using MoreLinq;

    /// <summary>
    /// Keeps no per-run state in fields; every run works from the arguments to process plus the
    /// injected collaborators.
    /// </summary>
    public class MeasureProcessor {

        /// <summary>
        /// Used in this class only to write sync error log entries, never to read data.
        /// </summary>
        RcMasterRepository _rcMasterRepository;

        RcApiClient apiClient;
        /// <summary>
        /// Reads mappings in both sync passes and stores mappings for units newly created in
        /// Pantheon; the initialization step builds its own repository from rcConnectionString
        /// instead.
        /// </summary>
        RcDataMappingRepository rcDataMappingManager;

        /// <summary>
        /// Chunk size for the code lookups made during map initialization; it is handed to MoreLinq
        /// Batch, which needs a positive size.
        /// </summary>
        private readonly int CODE_ID_MAP_BATCH_SIZE;

        /// <summary>
        /// Page size shared by both sync passes; each loop adds it to skip to move to the next
        /// page.
        /// </summary>
        private static readonly int MEASUREMENT_UNITS_BATCH_SIZE = 1000;

        public MeasureProcessor(
            RcMasterRepository rcMasterRepository, 
                        
            RcApiClient apiClient,
            RcDataMappingRepository rcDataMappingManager,
            int CODE_ID_MAP_BATCH_SIZE
            ) {
            _rcMasterRepository = rcMasterRepository;
            
            this.apiClient = apiClient;
            this.rcDataMappingManager = rcDataMappingManager;

            this.CODE_ID_MAP_BATCH_SIZE = CODE_ID_MAP_BATCH_SIZE;
        }

        /// <summary>
        /// Returns -1 when map initialization throws InvalidOperationException; any other
        /// exception, from either step, propagates to the caller.
        /// </summary>
        public async Task<int> process(
            int masterSiteId,
            int localSiteId,
            DateTime lastSynchronizationTime,
            DateTime currentTime,
            PantheonApi.Data.DbModels.RC.Master.vRA_LastSyncStatus lastSyncStatus,
            string pantheonConnectionString, string rcConnectionString
            ) {

            try {
                // Build and revision are passed as 0 here, whereas the sync passes use the values
                // from lastSyncStatus.
                await _initializeMeasurementUnitsDataMap(rcConnectionString, pantheonConnectionString, masterSiteId, localSiteId, currentTime, 0, 0);
            } catch (InvalidOperationException i) {
                // Source, message and stack trace go into one text entry, and the method returns
                // before any sync step runs, so no unit is copied in either direction.
                await _rcMasterRepository.InsertSyncErrorDataLog(
                    masterSiteId,
                    ErrorDataType.Message,
                    "Data mapping failed.",
                    null,
                    "SiteID: " + masterSiteId + "\n\n" +
                    " SOURCE:" + i.Source + "\n\n" +
                    " MESSAGE:" + i.Message + "\n\n" +
                    " STACKTRACE:" + i.StackTrace);

                return -1;
            }

            return await _syncMeasurementUnits(
                masterSiteId, 
                localSiteId, 
                lastSynchronizationTime, 
                currentTime, 
                lastSyncStatus, 
                pantheonConnectionString, rcConnectionString);
        }

        /// <summary>
        /// Returns the number of RC rows inserted, updated or deleted across all pages; Pantheon
        /// writes are not counted. A failed RC read or write returns a ResponseCodes value at once,
        /// leaving earlier pages already written, while Pantheon transfer errors are only logged
        /// and the loops go on.
        /// </summary>
        private async Task<int> _syncMeasurementUnits(
            int masterSiteId,
            int localSiteId,
            DateTime lastSynchronizationTime,
            DateTime currentTime,
                        PantheonApi.Data.DbModels.RC.Master.vRA_LastSyncStatus lastSyncStatus,
            string pantheonConnectionString, string rcConnectionString
            ) {

#region INITAIZE
            // Encrypted once and reused by every API call in both passes.
            Encryption.PantheonEncryptor encryptor = Encryption.PantheonEncryptor.GenerateEncryptor();
            string encryptedPantheonConnectionString = encryptor.Encrypt(pantheonConnectionString);

            RcItemManager rcItemManager = new RcItemManager();
            int totalNumberOfAffectedMeasurementUnits = 0;

            int skip = 0; int take = MEASUREMENT_UNITS_BATCH_SIZE;

            // Fetched once per run and read by every page of the first pass.
            PrimaryKeyStringChangesData primaryKeyChanges = await apiClient.GetMeasurementUnitPrimaryKeyStringChanges(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, lastSynchronizationTime, currentTime);

            tRA_MeasurementUnitsWithDeletes_DestinationContract pantheonMeasurementUnitsBatch =
                await apiClient.GetUnitsOfMeasure(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, lastSynchronizationTime, currentTime, skip, take, true);
#endregion
            
#region FROM PA TO RC
            // Units with a null, empty or whitespace code are dropped, which also keeps the Trim
            // and ToLower calls in the merge away from a null code.
            pantheonMeasurementUnitsBatch.MeasurementUnits = pantheonMeasurementUnitsBatch.MeasurementUnits.Where(unit => !string.IsNullOrWhiteSpace(unit.code)).ToList();

            while (pantheonMeasurementUnitsBatch.MeasurementUnits.Any()) {

                // Rebuilt from the same data on each page; ToDictionary throws ArgumentException
                // if an anQId repeats in ChangedKeys or DeletedAnQIds.
                Dictionary<int, CodeChanges> changedIdsDict = primaryKeyChanges.ChangedKeys.ToDictionary(keyChange => keyChange.anQId, keyChange => keyChange);
                Dictionary<int, bool> deletedIdsDict = primaryKeyChanges.DeletedAnQIds.ToDictionary(id => id, id => true);

                List<int> allPantheonMeasurementUnitIds = pantheonMeasurementUnitsBatch.MeasurementUnits.Select(unit => unit.anQId).ToList();
                // Deleted ids are added so that their mapping rows are fetched with the page's
                // mappings.
                allPantheonMeasurementUnitIds.AddRange(deletedIdsDict.Keys);

                // Looks mappings up by Pantheon id only; null is passed for the local-id filter.
                IEnumerable<tRA_SyncDataMapping> dataMap = await rcDataMappingManager.GetDataMappingForTable("tRA_SetUM", null, allPantheonMeasurementUnitIds.ToArray());

                // A unit that is mapped but no longer present in RC is missing from the result,
                // and the merge skips it.
                int[] measureIdsToLookFor = dataMap.Select(map => map.local_id).ToArray();
                IEnumerable<tRA_SetUm> measurementUnitsInRc = await rcItemManager.GetMeasurementUnitsByIdsAsync(rcConnectionString, measureIdsToLookFor);

                // Only a null result counts as a failed read; an empty result goes on to the
                // merge, which then plans inserts.
                if(measurementUnitsInRc == null) {
                    return ResponseCodes.DESTINATION_READ_FAILED;
                }

                var dli = _mergeMeasurementUnitsPaToRc(lastSynchronizationTime, measurementUnitsInRc, pantheonMeasurementUnitsBatch.MeasurementUnits, deletedIdsDict, changedIdsDict, dataMap);

                List<tHE_SetUm_DestinationContract> paMeasurementUnitsToUpdate = new List<tHE_SetUm_DestinationContract>();
                List<tRA_SetUm_DestinationContract> rcMeasurementUnitsToUpdate = new List<tRA_SetUm_DestinationContract>();
                List<tRA_SetUm_DestinationContract> rcMeasurementUnitsToInsert = new List<tRA_SetUm_DestinationContract>();
                List<tRA_SetUm_DestinationContract> rcMeasurementUnitsToDelete = new List<tRA_SetUm_DestinationContract>();

                // In the RC cases the item's ids are copied onto the contract so RcItemManager
                // receives both keys. In the Pantheon case a new contract carries the RC id as
                // ReferredId, plus the merged code, name and version.
                foreach (DataProcessingItem<tRA_SetUm_DestinationContract> dpi in dli) {
                    switch (dpi.OperationType) {
                        case ProcessingOperationType.INSERT_RC:
                            dpi.ItemValue.RcId = dpi.RcId;
                            dpi.ItemValue.PantheonId = dpi.PantheonId;
                            rcMeasurementUnitsToInsert.Add(dpi.ItemValue); break;

                        case ProcessingOperationType.UPDATE_RC:
                            dpi.ItemValue.RcId = dpi.RcId;
                            dpi.ItemValue.PantheonId = dpi.PantheonId;
                            rcMeasurementUnitsToUpdate.Add(dpi.ItemValue); break;

                        case ProcessingOperationType.DELETE_RC:
                            dpi.ItemValue.RcId = dpi.RcId;
                            dpi.ItemValue.PantheonId = dpi.PantheonId;
                            rcMeasurementUnitsToDelete.Add(dpi.ItemValue); break;

                        case ProcessingOperationType.UPDATE_PANTHEON:
                            tHE_SetUm_DestinationContract m = new tHE_SetUm_DestinationContract {
                                RcId = dpi.RcId,
                                PantheonId = dpi.PantheonId,

                                ReferredId = dpi.RcId,
                                system_version_uts = dpi.ItemValue.system_version_uts,

                                code = dpi.ItemValue.code, name = dpi.ItemValue.name
                            };
                            paMeasurementUnitsToUpdate.Add(m); break;

                    }
                }

                // Writes run in the order insert, update, delete. A negative count stops the run
                // immediately, so later lists of this page and all later pages are not written.
                if (rcMeasurementUnitsToInsert.Any()) {
                    int insertedInRc = await rcItemManager.InsertMeasurementUnitsAsync(rcConnectionString, localSiteId, currentTime, rcMeasurementUnitsToInsert);
                    if(insertedInRc < 0) {
                        return ResponseCodes.INSERT_FAILED;
                    }

                    totalNumberOfAffectedMeasurementUnits += insertedInRc;
                }

                if (rcMeasurementUnitsToUpdate.Any()) {
                    int updatedInRc = await rcItemManager.UpdateMeasurementUnitsAsync(rcConnectionString, localSiteId, currentTime, rcMeasurementUnitsToUpdate);

                    if (updatedInRc < 0) {
                        return ResponseCodes.UPDATE_FAILED;
                    }

                    totalNumberOfAffectedMeasurementUnits += updatedInRc;
                }
                if (rcMeasurementUnitsToDelete.Any()) {
                    int deletedInRc = await rcItemManager.DeleteMeasurementUnitsAsync(rcConnectionString, localSiteId, currentTime, rcMeasurementUnitsToDelete);

                    if (deletedInRc < 0) {
                        return ResponseCodes.UPDATE_FAILED;
                    }

                    totalNumberOfAffectedMeasurementUnits += deletedInRc;
                }
                if (paMeasurementUnitsToUpdate.Any()) {

                    // The insert list is empty because this pass only updates units that already
                    // exist in Pantheon.
                    DataTransferResponse response = await apiClient.TransferMeasurementUnits(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision,
                        new List<tHE_SetUm_DestinationContract>(), paMeasurementUnitsToUpdate);

                    // Each failed key becomes one Data error row with its messages joined by
                    // commas; the page loop continues after logging.
                    if (response.HasAnyErrors) {
                        IEnumerable<tRA_SyncErrorData> errors = response.Errors.Select(
                            error => new tRA_SyncErrorData {
                                created = currentTime,
                                data = string.Join(",", error.Value.ErrorMessages),
                                message = "Error transferring measurement units.",
                                referred_id = error.Key,
                                site_id = masterSiteId,
                                type = ErrorDataType.Data.ToString()
                            }
                            );

                        await _rcMasterRepository.InsertMultipleSyncErrorDataLog(errors);
                    }
                }

                // Fetches and filters the next page the same way as the first, so the loop ends
                // when a filtered page is empty.
                skip += take;
                pantheonMeasurementUnitsBatch =
                    await apiClient.GetUnitsOfMeasure(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, lastSynchronizationTime, currentTime, skip, take, true);
                pantheonMeasurementUnitsBatch.MeasurementUnits = pantheonMeasurementUnitsBatch.MeasurementUnits.Where(unit => !string.IsNullOrWhiteSpace(unit.code)).ToList();
            }
#endregion

#region FROM RC TO PA
            // The second pass restarts paging at 0 and keeps the same page size, fetching RC units
            // of localSiteId for the same time window.
            skip = 0;
            IEnumerable<tRA_SetUm> rcMeasurementUnitsBatch = await rcItemManager.GetMeasurementUnitsAsync(rcConnectionString, localSiteId, skip, take, lastSynchronizationTime, currentTime);

            while (rcMeasurementUnitsBatch.Any()) {
                Dictionary<int, CodeChanges> changedIdsDict = primaryKeyChanges.ChangedKeys.ToDictionary(keyChange => keyChange.anQId, keyChange => keyChange);
                Dictionary<int, bool> deletedIdsDict = primaryKeyChanges.DeletedAnQIds.ToDictionary(id => id, id => true);

                int[] rcMeasurementUnitIds = rcMeasurementUnitsBatch.Select(s => s.measure_id).ToArray();
                // Mappings are looked up by RC id. An unmapped RC unit gets no row, so no Pantheon
                // id is requested for it and the merge plans an insert.
                IEnumerable<tRA_SyncDataMapping> dataMap = await rcDataMappingManager.GetDataMappingForTable("tRA_SetUM", localIds: rcMeasurementUnitIds);

                int[] pantheonMeasurementUnitIds = dataMap.Select(map => map.pantheon_id).ToArray();
                IEnumerable<tRA_SetUm_DestinationContract> pantheonMeasureUnitsBatch =
                    await apiClient.GetUnitsOfMeasureByIds(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, pantheonMeasurementUnitIds);

                // A null result counts as a failed read; an empty one means no mapped unit was
                // found in Pantheon.
                if (pantheonMeasureUnitsBatch == null) {
                    return ResponseCodes.DESTINATION_READ_FAILED;
                }

                var mergedMeasurementUnits = _mergeMeasurementUnitsRcToPa(lastSynchronizationTime, rcMeasurementUnitsBatch, pantheonMeasureUnitsBatch, dataMap);

                List<tHE_SetUm_DestinationContract> paMeasurementUnitsToUpdate = new List<tHE_SetUm_DestinationContract>();
                List<tHE_SetUm_DestinationContract> paMeasurementUnitsToInsert = new List<tHE_SetUm_DestinationContract>();

                // Both cases build the same contract shape with ReferredId set to the RC id; only
                // the target list differs.
                foreach (var mu_item in mergedMeasurementUnits) {
                    switch (mu_item.OperationType) {
                        case ProcessingOperationType.INSERT_PANTHEON:
                            tHE_SetUm_DestinationContract m_ins = new tHE_SetUm_DestinationContract {
                                PantheonId = mu_item.PantheonId,
                                RcId = mu_item.RcId,

                                ReferredId = mu_item.RcId,
                                system_version_uts = mu_item.ItemValue.system_version_uts,

                                code = mu_item.ItemValue.code, name = mu_item.ItemValue.name
                            };
                            paMeasurementUnitsToInsert.Add(m_ins); break;

                        case ProcessingOperationType.UPDATE_PANTHEON:
                            tHE_SetUm_DestinationContract m_upd = new tHE_SetUm_DestinationContract {
                                PantheonId = mu_item.PantheonId,
                                RcId = mu_item.RcId,

                                ReferredId = mu_item.RcId,
                                system_version_uts = mu_item.ItemValue.system_version_uts,

                                code = mu_item.ItemValue.code, name = mu_item.ItemValue.name
                            };
                            paMeasurementUnitsToUpdate.Add(m_upd); break;
                    }
                }

                // Inserts and updates go to Pantheon in one call, and the call is skipped when
                // both lists are empty.
                if (paMeasurementUnitsToInsert.Any() || paMeasurementUnitsToUpdate.Any()) {

                    DataTransferResponse response = await apiClient.TransferMeasurementUnits(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision,
                        paMeasurementUnitsToInsert, paMeasurementUnitsToUpdate);

                    // Mappings for newly created Pantheon rows are saved only when the response
                    // reports no errors at all.
                    if (response.HasAnyErrors) {
                        IEnumerable<tRA_SyncErrorData> errors = response.Errors.Select(
                            error => new tRA_SyncErrorData {
                                created = currentTime,
                                data = string.Join(",", error.Value.ErrorMessages),
                                message = "Error transferring measurement units.",
                                referred_id = error.Key,
                                site_id = masterSiteId,
                                type = ErrorDataType.Data.ToString()
                            }
                            );

                        await _rcMasterRepository.InsertMultipleSyncErrorDataLog(errors);
                    } else if (response.InsertedRowIdCodes.Any()) {
                        // Save mapping
                        List<tRA_SyncDataMapping> mappingToAdd = new List<tRA_SyncDataMapping>();
                        foreach (RowIdCodeData rowIdCode in response.InsertedRowIdCodes) {
                            // Returned codes are matched to merged items by exact, case-sensitive
                            // equality. First throws InvalidOperationException when nothing
                            // matches; that throw is outside the try in process and reaches the
                            // caller. When two items share a code, the first one's RcId is used.
                            var m = mergedMeasurementUnits.First(s => s.ItemValue.code == rowIdCode.Code);
                            mappingToAdd.Add(new tRA_SyncDataMapping() { local_id = m.RcId, pantheon_id = rowIdCode.Id, table_name = "tRA_SetUM" });
                        }

                        await rcDataMappingManager.InsertDataMapping(mappingToAdd);
                    }
                }

                skip += take;
                rcMeasurementUnitsBatch = await rcItemManager.GetMeasurementUnitsAsync(rcConnectionString, localSiteId, skip, take, lastSynchronizationTime, currentTime);
            }
#endregion

            // Only RC writes from the first pass are counted; the second pass adds nothing to the
            // total.
            return totalNumberOfAffectedMeasurementUnits;
        }

        /// <summary>
        /// 'from' means affected items from Pantheon
        /// 'to' means affected place
        /// </summary>
        private IEnumerable<DataProcessingItem<tRA_SetUm_DestinationContract>> _mergeMeasurementUnitsPaToRc(
            DateTime synchronizationIntervalStartTime,

            IEnumerable<tRA_SetUm> rcMeasurementUnits,
            IEnumerable<tRA_SetUm_DestinationContract> pantheonMeasurementUnits,
            Dictionary<int, bool> deletedPantheonMeasurementUnits,
            Dictionary<int, CodeChanges> pkChanges,
            IEnumerable<tRA_SyncDataMapping> dataMap
            ) {

            // Plans zero, one or two operations for each Pantheon unit by comparing it with its
            // mapped RC unit. ToDictionary throws ArgumentException if a Pantheon id or an RC
            // measure_id repeats.
            Dictionary<int, int> rcPantheonMap = dataMap.ToDictionary(m => m.pantheon_id, m => m.local_id);
            Dictionary<int, tRA_SetUm> rcMeasurementsDict = rcMeasurementUnits.ToDictionary(s => s.measure_id, s => s);

            List<DataProcessingItem<tRA_SetUm_DestinationContract>> resultList = new List<DataProcessingItem<tRA_SetUm_DestinationContract>>();

            foreach (var pantheonMU in pantheonMeasurementUnits) {

                // 0 stands for "not mapped", so an RC id of 0 would be treated as unmapped.
                int rcId = rcPantheonMap.ContainsKey(pantheonMU.anQId) ? rcPantheonMap[pantheonMU.anQId] : 0;
                // mapped, but the RC unit is gone: skip it, inserting it again would map the Pantheon unit twice
                if (rcId != 0 && !rcMeasurementsDict.ContainsKey(rcId))
                    continue;

                tRA_SetUm rcMU = rcId == 0 ? null : rcMeasurementsDict[rcId];

                // insert to rc
                if (rcMU == null) {
                    // The Pantheon contract itself becomes the item value, with RcId 0 because RC
                    // has not assigned an id yet.
                    resultList.Add(new DataProcessingItem<tRA_SetUm_DestinationContract> {
                        OperationType = ProcessingOperationType.INSERT_RC,
                        RcId = 0,
                        PantheonId = pantheonMU.anQId,
                        ItemValue = pantheonMU
                    });
                    continue;
                }

                // if both items are current and are identical skip
                if (rcMU.system_version_uts == pantheonMU.system_version_uts)
                    continue;

                // negate/resolve item versions conflict
                if (pantheonMU.system_version_uts > rcMU.system_version_uts) {
                    resultList.Add(new DataProcessingItem<tRA_SetUm_DestinationContract> {
                        OperationType = ProcessingOperationType.UPDATE_RC,
                        RcId = rcId,
                        PantheonId = pantheonMU.anQId,
                        ItemValue = pantheonMU
                    });

                    if (!(rcMU.system_version_uts > synchronizationIntervalStartTime))
                        continue;
                } else {
                    // RC is newer, so Pantheon receives RC's name and version but keeps its own
                    // code. For example, Pantheon "KG"/"Kilo" at 10:00 and RC "KG"/"Kilogram" at
                    // 11:00 produce an update setting Pantheon's name to "Kilogram".
                    resultList.Add(new DataProcessingItem<tRA_SetUm_DestinationContract> {
                        OperationType = ProcessingOperationType.UPDATE_PANTHEON,
                        RcId = rcId,
                        PantheonId = pantheonMU.anQId,

                        ItemValue = new tRA_SetUm_DestinationContract {
                            system_version_uts = rcMU.system_version_uts,

                            code = pantheonMU.code,
                            anQId = pantheonMU.anQId,
                            RcId = rcId,
                            name = rcMU.name,
                            PantheonId = pantheonMU.anQId
                        }
                    });

                    // When Pantheon reported a key change for this unit, the code is compared
                    // ignoring case and surrounding spaces. For example, Pantheon "KGM" against RC
                    // "kg" also queues an RC update that writes "KGM" into RC, keeping RC's name
                    // and version.
                    if (pkChanges.ContainsKey(pantheonMU.anQId) && 
                    pantheonMU.code.Trim().ToLower() != rcMU.code.Trim().ToLower()
                    ) {
                        resultList.Add(new DataProcessingItem<tRA_SetUm_DestinationContract> {
                            OperationType = ProcessingOperationType.UPDATE_RC,
                            RcId = rcId,
                            PantheonId = pantheonMU.anQId,

                            ItemValue = new tRA_SetUm_DestinationContract {
                                system_version_uts = rcMU.system_version_uts,

                                code = pantheonMU.code,
                                anQId = pantheonMU.anQId,
                                PantheonId = pantheonMU.anQId,
                                name = rcMU.name,
                                RcId = rcId
                            }
                        });
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// Plans operations for each RC unit of a page against its mapped Pantheon unit. Only
        /// inserts and RC-newer updates are produced; a newer Pantheon unit yields nothing here,
        /// since only the first pass writes Pantheon data into RC.
        /// </summary>
        private IEnumerable<DataProcessingItem<tRA_SetUm_DestinationContract>> _mergeMeasurementUnitsRcToPa(
            DateTime synchronizationIntervalStartTime,

            IEnumerable<tRA_SetUm> rcMeasurementUnits,
            IEnumerable<tRA_SetUm_DestinationContract> pantheonMeasurementUnits,
            IEnumerable<tRA_SyncDataMapping> dataMap
            ) {

            // Keyed by RC id here, the reverse of the first pass; a repeated local_id or anQId
            // makes ToDictionary throw ArgumentException.
            Dictionary<int, int> rcPantheonMap = dataMap.ToDictionary(m => m.local_id, m => m.pantheon_id);
            Dictionary<int, tRA_SetUm_DestinationContract> pantheonMeasurementUnitsDict = pantheonMeasurementUnits.ToDictionary(s => s.anQId, s => s);

            List<DataProcessingItem<tRA_SetUm_DestinationContract>> resultList = new List<DataProcessingItem<tRA_SetUm_DestinationContract>>();

            foreach (var rcMU in rcMeasurementUnits) {

                // 0 stands for "not mapped", as in the first pass.
                int pantheonId = rcPantheonMap.ContainsKey(rcMU.measure_id) ? rcPantheonMap[rcMU.measure_id] : 0;
                // mapped, but the Pantheon unit is gone: skip it, inserting it again would map the RC unit twice
                if (pantheonId != 0 && !pantheonMeasurementUnitsDict.ContainsKey(pantheonId))
                    continue;

                tRA_SetUm_DestinationContract pantheonMU = pantheonId == 0 ? null : pantheonMeasurementUnitsDict[pantheonId];

                // insert to Pantheon
                if (pantheonMU == null) {
                    // anQId and PantheonId are 0 because Pantheon assigns the id. The pairing is
                    // saved later from the transfer response, matched on this code.
                    resultList.Add(new DataProcessingItem<tRA_SetUm_DestinationContract> {
                        OperationType = ProcessingOperationType.INSERT_PANTHEON,
                        RcId = rcMU.measure_id,
                        PantheonId = 0,
                        ItemValue = new tRA_SetUm_DestinationContract {
                            system_version_uts = rcMU.system_version_uts,

                            code = rcMU.code,
                            anQId = 0,
                            name = rcMU.name,

                            PantheonId = 0,
                            RcId = rcMU.measure_id
                        }
                    });

                    continue;
                }

                // If both items are current, and have different version date/time, update the item with the more recent date/time.
                // If the items are identical, do nothing.
                if (rcMU.system_version_uts == pantheonMU.system_version_uts)
                    continue;

                // RC is newer, so both code and name come from RC, unlike the first pass, which
                // keeps Pantheon's code. For example, RC "pcs"/"Pieces" at 12:00 against Pantheon
                // "PC"/"Piece" at 09:00 sets Pantheon to "pcs"/"Pieces".
                if (rcMU.system_version_uts > pantheonMU.system_version_uts) {
                    resultList.Add(new DataProcessingItem<tRA_SetUm_DestinationContract> {
                        OperationType = ProcessingOperationType.UPDATE_PANTHEON,
                        RcId = rcMU.measure_id,
                        PantheonId = pantheonId,
                        ItemValue = new tRA_SetUm_DestinationContract {
                            system_version_uts = rcMU.system_version_uts,

                            code = rcMU.code,
                            anQId = pantheonMU.anQId,

                            RcId = rcMU.measure_id,
                            PantheonId = pantheonId,

                            name = rcMU.name
                        }
                    });
                }
            }

            return resultList;
        }

        /// <summary>
        /// Pairs unmapped RC units with Pantheon units by code and saves all new pairs in one
        /// insert at the end. A collision in any batch throws before that insert, so none of the
        /// pairs from earlier batches are saved.
        /// </summary>
        private async Task _initializeMeasurementUnitsDataMap(string rcConnectionString, string pantheonConnectionString, int masterSiteId, int localSiteId, DateTime to, int build, int revision) {
            // A fixed early lower bound, so every unmapped RC unit up to the current time is
            // considered.
            DateTime from = new DateTime(1990, 01, 01);

            RcDataMappingRepository dataMapRepository = new RcDataMappingRepository(rcConnectionString, localSiteId, masterSiteId);

            IEnumerable<RowIdCodeData> unmappedRcData = await dataMapRepository.GetUnmappedConceptRowIdCodes(SynchronizationConcepts.MeasurementUnits.Concept, from, to);
            List<string> unmappedRcCodes = unmappedRcData.Select(ud => ud.Code).ToList();
            
            List<tRA_SyncDataMapping> mappingToInsert = new List<tRA_SyncDataMapping>();

            Encryption.PantheonEncryptor encryptor = Encryption.PantheonEncryptor.GenerateEncryptor();
            string encryptedPantheonConnectionString = encryptor.Encrypt(pantheonConnectionString);

            // Codes are looked up in Pantheon in chunks of CODE_ID_MAP_BATCH_SIZE; for example,
            // 2,500 codes with a size of 1000 make three calls.
            var batchedUnmappedRcCodes = unmappedRcCodes.Batch(CODE_ID_MAP_BATCH_SIZE);
            foreach (IEnumerable<string> rcCodeBatch in batchedUnmappedRcCodes) {

                IEnumerable<RowIdCodeData> unmappedPaData = await apiClient.GetMeasurementUnitsMapByCodes(encryptedPantheonConnectionString, masterSiteId, build, revision, rcCodeBatch);
                // Codes are trimmed and lower-cased to match the RC side. Two returned codes that
                // normalize alike, such as "KG" and "kg ", make ToDictionary throw
                // ArgumentException, which process does not catch.
                Dictionary<string, int> unmappedPaDataDict = unmappedPaData.ToDictionary(up => up.Code.Trim().ToLower(), up => up.Id);
                
                int[] unmappedPaIds = unmappedPaDataDict.Values.ToArray();

                // If any Pantheon id found by code is already mapped to some RC unit, pairing it
                // again would give it a second mapping, so the whole initialization stops with
                // InvalidOperationException.
                if (unmappedPaIds.Any()) {
                    // Get insert here IDs shared between Pa and RC
                    IEnumerable<tRA_SyncDataMapping> commonPaIds = await dataMapRepository.GetDataMappingForTable("tRA_SetUM", pantheonIds: unmappedPaIds);
                    if (commonPaIds.Any()) {
                        throw new InvalidOperationException("Error: Possible key colision while mapping measures.");
                    }
                }

                // Every unmapped RC unit is checked against this batch's results, not only the
                // codes sent in the batch. An RC code " Kg" matches a returned "KG" through the
                // same normalization.
                foreach (RowIdCodeData ud in unmappedRcData) {
                    string code = ud.Code.Trim().ToLower();

                    if (unmappedPaDataDict.ContainsKey(code)) {
                        mappingToInsert.Add(new tRA_SyncDataMapping { local_id = ud.Id, pantheon_id = unmappedPaDataDict[code], table_name = MeasurementUnits.TableName });
                    }
                }
            }

            // One insert for all batches, skipped when no code matched.
            if (mappingToInsert.Any()) {
                // save additional mapping
                await dataMapRepository.InsertDataMapping(mappingToInsert);
            }
        }
        
    }
}
