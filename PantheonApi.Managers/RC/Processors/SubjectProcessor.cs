/*
 * Synchronizes subject records in both directions between a Pantheon site, reached through
 * RcApiClient, and an RC database, using the tRA_SetSubj data mapping to pair their ids. process
 * first links unmapped RC subjects to Pantheon subjects with the same right-trimmed code, then
 * calls _syncSubjectsAsync. That method runs two paging phases over the same time window: Pantheon
 * changes into RC, then RC changes back into Pantheon. In each page a merge method compares
 * system_version_uts values and emits insert, update or delete items, which are applied in bulk.
 * Failures and warnings go to the sync error log through the master repository.
 */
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
    /// Keeps only the injected repositories, API client and code batch size in fields; site ids,
    /// the time window and connection strings are passed into each call of process.
    /// </summary>
    public class SubjectProcessor
    {
        /// <summary>
        /// Target of every sync error and warning log entry, written on each failure or warning
        /// path.
        /// </summary>
        private RcMasterRepository _rcMasterRepository;
        /// <summary>
        /// Number of unmapped RC codes sent per Pantheon lookup in _initializeSubjectsDataMap;
        /// MoreLinq Batch with a size of 500 splits 1200 codes into batches of 500, 500 and 200.
        /// </summary>
        private readonly int CODE_ID_MAP_BATCH_SIZE;
        private RcApiClient apiClient;
        /// <summary>
        /// Reads and writes the tRA_SetSubj id mapping, whose local_id is the RC id and pantheon_id
        /// the Pantheon id; both phases pair records through it.
        /// </summary>
        private RcDataMappingRepository rcDataMappingManager;

        private static readonly int SUBJECTS_BATCH_SIZE = 1000;
        private static readonly int SUBJECTS_TRANSFER_BATCH_SIZE = 1000;
        /// <summary>
        /// Page size for both paging loops: skip grows by this value, so pages start at offsets 0,
        /// 1000, 2000 and so on.
        /// </summary>
        private static readonly int SUBJECTS_LOAD_BATCH_SIZE = 1000;

        public SubjectProcessor(RcMasterRepository rcMasterRepository, RcApiClient apiClient, RcDataMappingRepository rcDataMappingManager, int CODE_ID_MAP_BATCH_SIZE)
        {
            _rcMasterRepository = rcMasterRepository;
            this.apiClient = apiClient;
            this.rcDataMappingManager = rcDataMappingManager;
            this.CODE_ID_MAP_BATCH_SIZE = CODE_ID_MAP_BATCH_SIZE;
        }

        /// <summary>
        /// Returns -1 when the initial code mapping raises InvalidOperationException, otherwise the
        /// result of _syncSubjectsAsync, which is either a row count or a negative ResponseCodes
        /// value. Only InvalidOperationException is caught; any other exception from the client or
        /// repositories reaches the caller.
        /// </summary>
        public async Task<int> process(int masterSiteId, int localSiteId, DateTime lastSynchronizationTime, DateTime currentTime, vRA_LastSyncStatus lastSyncStatus, string pantheonConnectionString, string rcConnectionString)
        {
            try
            {
                // The Pantheon connection string goes to the API client only in encrypted form,
                // while the RC connection string is used as given.
                string _encryptedPantheonConnectionString = Encryption.PantheonEncryptor.GenerateEncryptor().Encrypt(pantheonConnectionString);

                //write pantheon data
                await apiClient.GetSubjects(_encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, lastSynchronizationTime, currentTime, 0, SUBJECTS_LOAD_BATCH_SIZE, true);

                //init map
                await _initializeSubjectsDataMap(rcConnectionString, pantheonConnectionString, masterSiteId, localSiteId, currentTime, 0, 0);
            }
            catch (InvalidOperationException ex) 
            {
                // Source, message and stack trace go to the log as type OTHER; a key collision
                // thrown by _initializeSubjectsDataMap is reported this way.
                await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.OTHER, "Data mapping failed.", referred_id: null, data: "SiteID: " + masterSiteId + "\n\n SOURCE:" + ex.Source + "\n\n MESSAGE:" + ex.Message + "\n\n STACKTRACE:" + ex.StackTrace);
                return -1;
            }

            // Reached only when mapping finished without an InvalidOperationException.
            return await this._syncSubjectsAsync(masterSiteId, localSiteId, lastSynchronizationTime, currentTime, lastSyncStatus, pantheonConnectionString, rcConnectionString);
        }
     
        /// <summary>
        /// Synchronizes subjects between PA and RC
        /// </summary>
        /// <param name="rcConnectionString">RC DB connection string</param>
        /// <param name="localSiteId">local site ID</param>
        /// <returns>num of affected rows or negative value in case error</returns>
        private async Task<int> _syncSubjectsAsync(int masterSiteId, int localSiteId, DateTime lastSynchronizationTime, DateTime currentTime, vRA_LastSyncStatus lastSyncStatus, string pantheonConnectionString, string rcConnectionString)
        {
            Encryption.PantheonEncryptor pe = Encryption.PantheonEncryptor.GenerateEncryptor();

            // Encrypted once and reused for every API call in both phases.
            string encryptedPantheonConnectionString = pe.Encrypt(pantheonConnectionString);

            // managers
            RcSubjectManager rcSubjectManager = new RcSubjectManager();
            RcCountryManager rcCountryManager = new RcCountryManager();

            // Sums only RC-side rows inserted, updated and deleted in phase one; Pantheon
            // transfers in either direction add nothing to it.
            int totalNumberOfAffectedSubjects = 0;

            int skip = 0;
            int take = SUBJECTS_LOAD_BATCH_SIZE;

            // Primary-key changes and deleted ids are fetched once for the whole window and reused
            // on every page.
            PrimaryKeyStringChangesData primaryKeyChanges = await apiClient.GetSubjectPrimaryKeyStringChanges(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, lastSynchronizationTime, currentTime);
            tRA_SubjectsWithDeletes_DestinationContract pantheonSubjectsBatch = await apiClient.GetSubjects(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, lastSynchronizationTime, currentTime, skip, take, includeDeleted: true);
            // Subjects with a null, empty or whitespace code are dropped before merging. Because
            // the loop tests the filtered list, a page in which every subject has a blank code
            // ends the loop in the same way an empty page does.
            pantheonSubjectsBatch.Subjects = pantheonSubjectsBatch.Subjects.Where(subject => !string.IsNullOrWhiteSpace(subject.code)).ToList();

            // Phase one, Pantheon to RC: each pass merges one page, applies RC inserts, updates
            // and deletes, sends RC-newer values to Pantheon, then fetches the next page.
            while (pantheonSubjectsBatch.Subjects.Any())
            {
                // ToDictionary requires distinct anQId values and throws ArgumentException on a
                // duplicate.
                Dictionary<int, CodeChanges> changedIdsDict = primaryKeyChanges.ChangedKeys.ToDictionary(keyChange => keyChange.anQId, keyChange => keyChange);
                Dictionary<int, bool> deletedIdsDict = primaryKeyChanges.DeletedAnQIds.ToDictionary(id => id, id => true);

                List<tRA_SetSubj_DestinationContract> paSubjectsToRCBatch = pantheonSubjectsBatch.Subjects.ToList();
                List<int> paSubjectIds = paSubjectsToRCBatch.Select(paSubject => paSubject.anQId).ToList();
                // Deleted Pantheon ids join the lookup so their mappings and RC rows are loaded
                // and the merge can deactivate them; they are added on every page, not only the
                // first.
                paSubjectIds.AddRange(deletedIdsDict.Keys);

                // Only ids that already have a mapping come back; an unmapped Pantheon subject
                // gets no entry and is treated as new by the merge.
                IEnumerable<tRA_SyncDataMapping> dataMap = await rcDataMappingManager.GetDataMappingForTable("tRA_SetSubj", localIds: null, pantheonIds: paSubjectIds.ToArray());
                int[] localSubjectIds = dataMap.Select(map => map.local_id).ToArray();
                IEnumerable<tRA_SetSubj> rcSubjectsToPaBatch = await rcSubjectManager.GetSubjectsByIdsAsync(rcConnectionString, localSiteId, localSubjectIds);
                // A null result counts as a failed RC read and aborts the whole sync; rows written
                // for earlier pages are not undone here.
                if (rcSubjectsToPaBatch == null)
                {
                    return ResponseCodes.DESTINATION_READ_FAILED;
                }

                List<string> receivedCountryCodes = paSubjectsToRCBatch.Select(s => s.countryISOCode).ToList();
                var countries = await rcCountryManager.GetCountryByISOCodesAsync(rcConnectionString, localSiteId, receivedCountryCodes);
                // One entry per country code that RC returned, since GroupBy collapses repeats.
                var foundCountryCodes = countries.GroupBy(g => g.acCountryCode).Select(c => c.First().acCountryCode).ToList();
                // Codes used by this page that RC lacks; Except also removes duplicates, so
                // received codes AA, AA, BB and CC with RC holding AA and BB give just CC.
                var missingCountryCodes = receivedCountryCodes.Except(foundCountryCodes).ToList();
                if (missingCountryCodes.Any())
                {
                    // Builds PantheonId:acName:country entries for the warning text.
                    var invalidSubjectIds = paSubjectsToRCBatch
                        .Where(s => missingCountryCodes.Contains(s.countryISOCode))
                        .Select(i => $"{i.PantheonId}:{i.acName}:{i.countryISOCode}").ToList();
                    string warningData = "WARNING SUBJECTS INSERT PA -> RC MISSING COUNTRIES FOR USERS, [PantheonId:acName:Country]: ["+ String.Join(",", invalidSubjectIds) + "]  ||  ";
                    await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.CUSTOMER, "Subjects PA -> RC warning.", data: warningData);
                    // Subjects with an unknown country are logged as a CUSTOMER warning and
                    // removed from this page, so they are neither inserted nor updated in RC and
                    // their RC rows are not compared in this pass.
                    paSubjectsToRCBatch.RemoveAll(s => missingCountryCodes.Contains(s.countryISOCode));
                }

                // See _mergeSubjectsPaToRc for how each operation type is chosen.
                IEnumerable<DataProcessingItem<tRA_SetSubj_DestinationContract>> mergedSubjectsBatch = _mergeSubjectsPaToRc(lastSynchronizationTime, rcSubjectsToPaBatch, paSubjectsToRCBatch, deletedIdsDict, changedIdsDict, dataMap, countries);

                var mergedSubjectsBatchCount = mergedSubjectsBatch.Count();

                List<tHE_SetSubj_DestinationContract> pantheonSubjectsToUpdate = new List<tHE_SetSubj_DestinationContract>();
                List<tRA_SetSubj_DestinationContract> rcSubjectsToUpdate = new List<tRA_SetSubj_DestinationContract>();
                List<tRA_SetSubj_DestinationContract> rcSubjectsToInsert = new List<tRA_SetSubj_DestinationContract>();
                List<tRA_SetSubj_DestinationContract> rcSubjectsToDelete = new List<tRA_SetSubj_DestinationContract>();
                // Sorts merged items into bulk lists by operation; any other type, such as
                // INSERT_PANTHEON, which this merge never emits, is ignored.
                foreach (DataProcessingItem<tRA_SetSubj_DestinationContract> subject in mergedSubjectsBatch)
                {
                    switch (subject.OperationType)
                    {
                        case ProcessingOperationType.INSERT_RC:
                            // Ids from the processing item are copied onto the contract before it
                            // enters a bulk list; for INSERT_RC the RcId is 0 because no RC row
                            // exists yet.
                            subject.ItemValue.RcId = subject.RcId;
                            subject.ItemValue.PantheonId = subject.PantheonId;
                            rcSubjectsToInsert.Add(subject.ItemValue);
                            break;
                        case ProcessingOperationType.UPDATE_RC:
                            subject.ItemValue.RcId = subject.RcId;
                            subject.ItemValue.PantheonId = subject.PantheonId;
                            rcSubjectsToUpdate.Add(subject.ItemValue);
                            break;
                        case ProcessingOperationType.DELETE_RC:
                            subject.ItemValue.RcId = subject.RcId;
                            subject.ItemValue.PantheonId = subject.PantheonId;
                            rcSubjectsToDelete.Add(subject.ItemValue);
                            break;
                        // These items carry RC values; ReferredId holds the Pantheon id here,
                        // while phase two puts the RC id there, and oib_prefix is sent as
                        // code_prefix.
                        case ProcessingOperationType.UPDATE_PANTHEON:
                            tHE_SetSubj_DestinationContract item = new tHE_SetSubj_DestinationContract()
                            {
                                RcId = subject.RcId,
                                PantheonId = subject.PantheonId,
                                ReferredId = subject.PantheonId,
                                acName = subject.ItemValue.acName,
                                code = subject.ItemValue.code,
                                acBuyer = subject.ItemValue.acBuyer,
                                acDept = subject.ItemValue.acDept,
                                acSupplier = subject.ItemValue.acSupplier,
                                acWarehouse = subject.ItemValue.acWarehouse,
                                is_active = subject.ItemValue.is_active,
                                is_vat = subject.ItemValue.is_vat,
                                oib = subject.ItemValue.oib,
                                street = subject.ItemValue.street,
                                system_version_uts = subject.ItemValue.system_version_uts,
                                code_prefix = subject.ItemValue.oib_prefix,
                                town = subject.ItemValue.town,
                                zip_code = subject.ItemValue.zip_code,
                                countryISOCode = subject.ItemValue.countryISOCode
                            };

                            pantheonSubjectsToUpdate.Add(item);
                            break;
                        default:
                            break;
                    }
                }

                // bulk insert
                if (rcSubjectsToInsert.Any())
                {
                    int numberOfInsertedRows = 0;

                    try
                    {
                        // Only the insert is wrapped in try/catch: an exception here is logged
                        // with its message and reported as INSERT_FAILED, while exceptions from
                        // update and delete propagate.
                        numberOfInsertedRows = await rcSubjectManager.InsertSubjectsAsync(rcConnectionString, localSiteId, currentTime, rcSubjectsToInsert, countries);
                    }
                    catch (Exception ex)
                    {
                        await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.CUSTOMER, "Subjects insert PA -> RC error.", data: ex.Message);
                        return ResponseCodes.INSERT_FAILED;
                    }

                    // A negative count is the manager's failure signal; every PantheonId:acName
                    // pair of the insert list is logged, not only the failing rows.
                    if (numberOfInsertedRows < 0)
                    {
                        var subjectIds = rcSubjectsToInsert.Select(i => $"{i.PantheonId}:{i.acName}").ToList();
                        string errorData = "ERROR SUBJECTS INSERT PA -> RC, [PantheonId:acName]: ["+string.Join(",", subjectIds) + "]  ||  ";
                        await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.CUSTOMER, "Subjects insert PA -> RC error.", data: errorData);
                        return ResponseCodes.INSERT_FAILED;
                    }

                    totalNumberOfAffectedSubjects += numberOfInsertedRows;
                }

                // bulk update
                if (rcSubjectsToUpdate.Any())
                {
                    int numberOfUpdatedRows = await rcSubjectManager.UpdateSubjectsAsync(rcConnectionString, localSiteId, currentTime, rcSubjectsToUpdate, countries);
                    // A negative count aborts with UPDATE_FAILED after logging every Pantheon id
                    // in the update list.
                    if (numberOfUpdatedRows < 0)
                    {
                        var subjectIds = rcSubjectsToUpdate.Select(i => i.PantheonId).ToList();
                        string errorData = "ERROR SUBJECTS UPDATE PA -> RC, PantheonIds: [" + String.Join(",", subjectIds) + "]  ||  ";
                        await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.CUSTOMER, "Subjects update PA -> RC error.", data: errorData);
                        return ResponseCodes.UPDATE_FAILED;
                    }

                    totalNumberOfAffectedSubjects += numberOfUpdatedRows;
                }

                // bulk delete
                if (rcSubjectsToDelete.Any())
                {
                    int numberOfDeletedRows = await rcSubjectManager.DeleteSubjectsAsync(rcConnectionString, localSiteId, currentTime, rcSubjectsToDelete);
                    // A failed delete is also reported as UPDATE_FAILED, with all Pantheon ids of
                    // the delete list in the log.
                    if (numberOfDeletedRows < 0)
                    {
                        var subjectIds = rcSubjectsToDelete.Select(i => i.PantheonId).ToList();
                        string errorData = "ERROR SUBJECTS DELETE PA -> RC, PantheonIds: [" + String.Join(",", subjectIds) + "]  ||  ";
                        await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.CUSTOMER, "Subjects delete PA -> RC error.", data: errorData);
                        return ResponseCodes.UPDATE_FAILED;
                    }

                    totalNumberOfAffectedSubjects += numberOfDeletedRows;
                }

                // send pantheon customer to be updated
                if (pantheonSubjectsToUpdate.Any())
                {
                    // The insert list is empty because phase one only pushes RC-newer values to
                    // subjects that Pantheon already holds.
                    DataTransferResponse response = await apiClient.TransferSubjects(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, new List<tHE_SetSubj_DestinationContract>(), pantheonSubjectsToUpdate);
                    // Each warning key becomes one log row with referred_id set to that key; its
                    // data lists every warning key followed by that entry's own messages.
                    if (response.Warnings.Any()) {
                        string warningData = "Warning on subjects update RC -> PA, RcIds: " + String.Join(",", response.Warnings.Keys);
                        IEnumerable<tRA_SyncErrorData> warningLogs = response.Warnings.Select(warning => new tRA_SyncErrorData
                        {
                            created = currentTime,
                            data = warningData + String.Join(",", warning.Value.ErrorMessages),
                            message = "Warning on subjects update.",
                            referred_id = warning.Key,
                            site_id = masterSiteId,
                            type = ErrorDataType.CUSTOMER.ToString()
                        });
                        await _rcMasterRepository.InsertMultipleSyncErrorDataLog(warningLogs);
                    }
                    // Transfer errors are logged but neither stop the loop nor change the returned
                    // count; each error row repeats the RC ids of the whole update list.
                    if (response.HasAnyErrors) {
                        var subjectRcIds = pantheonSubjectsToUpdate.Select(i => i.RcId).ToList();
                        string errorData = "ERROR SUBJECTS TRANSFER RC -> PA, RcIds: [" + String.Join(",", subjectRcIds) + "]  ||  ";
                        IEnumerable<tRA_SyncErrorData> errorLogs = response.Errors.Select(error => new tRA_SyncErrorData
                        {
                            created = currentTime,
                            data = errorData + String.Join(",", error.Value.ErrorMessages),
                            message = "Subjects transfer RC -> PA error.",
                            referred_id = error.Key,
                            site_id = masterSiteId,
                            type = ErrorDataType.CUSTOMER.ToString()
                        });
                        await _rcMasterRepository.InsertMultipleSyncErrorDataLog(errorLogs);
                    }
                }

                // With take 1000 the offsets run 0, 1000, 2000; the same window and filters are
                // used for each request.
                skip = skip + take;

                // Same request as the first page with the new offset; the blank-code filter is
                // applied again before the loop test.
                pantheonSubjectsBatch = await apiClient.GetSubjects(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, lastSynchronizationTime, currentTime, skip, take, includeDeleted: true);
                pantheonSubjectsBatch.Subjects = pantheonSubjectsBatch.Subjects.Where(subject => !string.IsNullOrWhiteSpace(subject.code)).ToList();
            }

            // Phase two, RC to Pantheon: paging restarts at zero over RC subjects selected by the
            // same window.
            skip = 0;
            take = SUBJECTS_LOAD_BATCH_SIZE;

            // load rc data batch
            IEnumerable<tRA_SetSubj> rcSubjectsBatch = await rcSubjectManager.GetSubjectsAsync(rcConnectionString, localSiteId, lastSynchronizationTime, currentTime, skip, take);
            while (rcSubjectsBatch.Any())
            {
                Dictionary<int, CodeChanges> changedIdsDict = primaryKeyChanges.ChangedKeys.ToDictionary(keyChange => keyChange.anQId, keyChange => keyChange);
                Dictionary<int, bool> deletedIdsDict = primaryKeyChanges.DeletedAnQIds.ToDictionary(id => id, id => true);

                int[] rcIds = rcSubjectsBatch.Select(s => s.partner_id).ToArray();
                // Looked up by RC id this time; RC subjects without a mapping get no entry and
                // become Pantheon inserts.
                var dataMap = await rcDataMappingManager.GetDataMappingForTable("tRA_SetSubj", pantheonIds: null, localIds: rcIds);

                int[] pantheonSubjectIds = dataMap.Select(map => map.pantheon_id).ToArray();

                // load pantheon customer batch using anQIds
                IEnumerable<tRA_SetSubj_DestinationContract> paSubjectsToRcBatch = await apiClient.GetSubjectsByIds(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, pantheonSubjectIds);
                if (paSubjectsToRcBatch == null)
                {
                    return ResponseCodes.DESTINATION_READ_FAILED;
                }

                // Countries are loaded by the RC country ids of this page, unlike phase one, which
                // looked them up by the ISO codes Pantheon sent.
                IEnumerable<tRA_SetCountry> countries = await rcCountryManager.GetCountryByIdsAsync(rcConnectionString, localSiteId, rcSubjectsBatch.Select(s => s.anCountryId).ToList());

                IEnumerable<DataProcessingItem<tRA_SetSubj_DestinationContract>> mergedSubjects = _mergeSubjectsRcToPa(lastSynchronizationTime, rcSubjectsBatch, paSubjectsToRcBatch, dataMap, countries);

                List<tHE_SetSubj_DestinationContract> pantheonSubjectsToUpdate = new List<tHE_SetSubj_DestinationContract>();
                List<tHE_SetSubj_DestinationContract> pantheonSubjectsToInsert = new List<tHE_SetSubj_DestinationContract>();
                foreach (DataProcessingItem<tRA_SetSubj_DestinationContract> subject in mergedSubjects)
                {
                    switch (subject.OperationType)
                    {
                        // New Pantheon rows keep PantheonId 0; in this phase ReferredId carries
                        // the RC id for both inserts and updates.
                        case ProcessingOperationType.INSERT_PANTHEON:
                            tHE_SetSubj_DestinationContract itemToInsert = new tHE_SetSubj_DestinationContract()
                            {
                                PantheonId = subject.PantheonId,
                                RcId = subject.RcId,
                                ReferredId = subject.RcId,
                                acName = subject.ItemValue.acName,
                                code = subject.ItemValue.code,
                                acBuyer = subject.ItemValue.acBuyer,
                                acDept = subject.ItemValue.acDept,
                                acSupplier = subject.ItemValue.acSupplier,
                                acWarehouse = subject.ItemValue.acWarehouse,
                                is_active = subject.ItemValue.is_active,
                                is_vat = subject.ItemValue.is_vat,
                                oib = subject.ItemValue.oib,
                                street = subject.ItemValue.street,
                                system_version_uts = subject.ItemValue.system_version_uts,
                                code_prefix = subject.ItemValue.oib_prefix,
                                zip_code = subject.ItemValue.zip_code,
                                town = subject.ItemValue.town,
                                countryISOCode = subject.ItemValue.countryISOCode
                            };

                            pantheonSubjectsToInsert.Add(itemToInsert);
                            break;
                        case ProcessingOperationType.UPDATE_PANTHEON:
                            tHE_SetSubj_DestinationContract itemToUpdate = new tHE_SetSubj_DestinationContract()
                            {
                                PantheonId = subject.PantheonId,
                                RcId = subject.RcId,
                                ReferredId = subject.RcId,
                                acName = subject.ItemValue.acName,
                                code = subject.ItemValue.code,
                                acBuyer = subject.ItemValue.acBuyer,
                                acDept = subject.ItemValue.acDept,
                                acSupplier = subject.ItemValue.acSupplier,
                                acWarehouse = subject.ItemValue.acWarehouse,
                                is_active = subject.ItemValue.is_active,
                                is_vat = subject.ItemValue.is_vat,
                                oib = subject.ItemValue.oib,
                                street = subject.ItemValue.street,
                                system_version_uts = subject.ItemValue.system_version_uts,
                                code_prefix = subject.ItemValue.oib_prefix,
                                zip_code = subject.ItemValue.zip_code,
                                town = subject.ItemValue.town,
                                countryISOCode = subject.ItemValue.countryISOCode
                            };

                            pantheonSubjectsToUpdate.Add(itemToUpdate);
                            break;
                        default:
                            break;
                    }
                }

                // One transfer carries both the inserts and the updates of the page.
                if (pantheonSubjectsToInsert.Any() || pantheonSubjectsToUpdate.Any()) {
                    DataTransferResponse response = await apiClient.TransferSubjects(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, pantheonSubjectsToInsert, pantheonSubjectsToUpdate);
                    if (response.Warnings.Any()) {
                        string warningData = "Warning on subjects insert or update RC -> PA, RcIds: " + String.Join(",", response.Warnings.Keys);
                        IEnumerable<tRA_SyncErrorData> warningLogs = response.Warnings.Select(warning => new tRA_SyncErrorData
                        {
                            created = currentTime,
                            data = warningData + String.Join(",", warning.Value.ErrorMessages),
                            message = "Warning on subjects insert or update.",
                            referred_id = warning.Key,
                            site_id = masterSiteId,
                            type = ErrorDataType.CUSTOMER.ToString()
                        });
                        await _rcMasterRepository.InsertMultipleSyncErrorDataLog(warningLogs);
                    }
                    // When any error is reported, the else branch that stores mappings for
                    // inserted rows is skipped for this page.
                    if (response.HasAnyErrors) {
                        var subjectRcIdsToInsert = pantheonSubjectsToInsert.Select(i => i.RcId).ToList();
                        var subjectRcIdsToUpdate = pantheonSubjectsToUpdate.Select(i => i.RcId).ToList();
                        string errorData = "ERROR SUBJECTS INSERT RC -> PA, RcIds: [" + String.Join(",", subjectRcIdsToInsert) + "]  ||  ERROR SUBJECTS UPDATE RC -> PA, RcIds: [" + String.Join(",", subjectRcIdsToUpdate) + "]  ||  ";
                        IEnumerable<tRA_SyncErrorData> errorLogs = response.Errors.Select(error => new tRA_SyncErrorData
                        {
                            created = currentTime,
                            data = errorData + String.Join(",", error.Value.ErrorMessages),
                            message = "Subjects transfer RC -> PA error.",
                            referred_id = error.Key,
                            site_id = masterSiteId,
                            type = ErrorDataType.CUSTOMER.ToString()
                        });
                        await _rcMasterRepository.InsertMultipleSyncErrorDataLog(errorLogs);
                    } else if (response.InsertedRowIdCodes.Any()) {
                        var mapToInsert = new List<tRA_SyncDataMapping>();
                        foreach (RowIdCodeData rowIdCode in response.InsertedRowIdCodes) {
                            // Matches by exact code equality, with no trimming, against all merged
                            // items of the page, update items included; First throws
                            // InvalidOperationException when no item has that code.
                            var rcSubject = mergedSubjects.First(s => s.ItemValue.code == rowIdCode.Code);
                            mapToInsert.Add(new tRA_SyncDataMapping {
                                local_id = rcSubject.RcId,
                                pantheon_id = rowIdCode.Id,
                                table_name = "tRA_SetSubj"
                            });
                        }
                        // Written once per page through the injected mapping repository.
                        await rcDataMappingManager.InsertDataMapping(mapToInsert);
                    }
                }

                // Advances by the page size exactly as in phase one.
                skip = skip + take;
                rcSubjectsBatch = await rcSubjectManager.GetSubjectsAsync(rcConnectionString, localSiteId, lastSynchronizationTime, currentTime, skip, take);
            }
            // Reached only when both phases ran to the end without an early return.
            return totalNumberOfAffectedSubjects;
        }

        /// <summary>
        /// Pairs each Pantheon subject with its mapped RC row. An unmapped subject gives INSERT_RC.
        /// For a mapped one, equal versions are skipped, a newer Pantheon version gives UPDATE_RC
        /// with the Pantheon contract, and a newer RC version gives UPDATE_PANTHEON with RC values.
        /// Deleted Pantheon ids are handled last. Example: Pantheon 200 against RC 150 gives
        /// UPDATE_RC; Pantheon 200 against RC 250 gives UPDATE_PANTHEON.
        /// </summary>
        private IEnumerable<DataProcessingItem<tRA_SetSubj_DestinationContract>> _mergeSubjectsPaToRc(DateTime synchronizationIntervalStartTime,
                                                                                                    IEnumerable<tRA_SetSubj> rcSubjects,
                                                                                                    IEnumerable<tRA_SetSubj_DestinationContract> pantheonSubjects,
                                                                                                    Dictionary<int, bool> deletedPantheonSubjects,
                                                                                                    Dictionary<int, CodeChanges> pkChanges,
                                                                                                    IEnumerable<tRA_SyncDataMapping> dataMap,
                                                                                                    IEnumerable<tRA_SetCountry> countries)
        {
            // pantheonId - rcId dict
            Dictionary<int, int> pantheonIdRCMap = dataMap.ToDictionary(m => m.pantheon_id, m => m.local_id);

            // rcId : customer dict
            Dictionary<int, tRA_SetSubj> rcSubjectsDict = rcSubjects.ToDictionary(s => s.partner_id, s => s);

            List<DataProcessingItem<tRA_SetSubj_DestinationContract>> dataToProcess = new List<DataProcessingItem<tRA_SetSubj_DestinationContract>>();
            foreach (tRA_SetSubj_DestinationContract pantheonSubject in pantheonSubjects)
            {
                // 0 stands for no mapping, so a mapped id is expected to be non-zero.
                int rcSubjectId = pantheonIdRCMap.ContainsKey(pantheonSubject.anQId) ? pantheonIdRCMap[pantheonSubject.anQId] : 0;

                // customer is deleted in rc
                tRA_SetSubj rcSubject = rcSubjectId == 0 ? null : rcSubjectsDict[rcSubjectId];
                if (rcSubject == null)
                {
                    dataToProcess.Add(new DataProcessingItem<tRA_SetSubj_DestinationContract>
                    {
                        OperationType = ProcessingOperationType.INSERT_RC,
                        RcId = 0,
                        PantheonId = pantheonSubject.anQId,
                        ItemValue = pantheonSubject
                    });
                    continue;
                }

                // rc version and paVersion are the same - do not have to merge anything
                if (rcSubject.system_version_uts == pantheonSubject.system_version_uts) { continue; }

                // Splits the RC oib when its first two characters are letters: AB12345 gives
                // prefix AB and value 12345. A one-letter oib such as A passes the same test,
                // giving prefix A and an empty value; a blank or null oib is left unsplit.
                string oib = rcSubject.oib;
                string oib_prefix = null;
                string oib_value = rcSubject.oib;
                if (oib != null && oib.Trim() != "" && oib.Take(2).All(char.IsLetter)) {
                    oib_prefix = new string(oib.Take(2).ToArray());
                    oib_value = new string(oib.Skip(2).ToArray());
                }
                // When the RC oib has no letter prefix, a non-blank Pantheon prefix is kept; the
                // prefix and value are used only by the UPDATE_PANTHEON item below.
                if (oib_prefix == null && pantheonSubject.oib_prefix != null && pantheonSubject.oib_prefix.Trim() != "") {
                    oib_prefix = pantheonSubject.oib_prefix;
                }

                // PA version is newer - update RC
                if (pantheonSubject.system_version_uts > rcSubject.system_version_uts)
                {
                    dataToProcess.Add(new DataProcessingItem<tRA_SetSubj_DestinationContract>
                    {
                        OperationType = ProcessingOperationType.UPDATE_RC,
                        RcId = rcSubjectId,
                        PantheonId = pantheonSubject.anQId,
                        ItemValue = pantheonSubject
                    });
                }
                // RC version is newer - update PA
                else
                {
                    // countries holds only the ISO codes present in this Pantheon page, so an RC
                    // country outside them yields a null code.
                    string countryCode = countries.Where(c => c.anCountryId == rcSubject.anCountryId).Select(c => c.acCountryCode).FirstOrDefault();

                    // updated pantheon
                    dataToProcess.Add(new DataProcessingItem<tRA_SetSubj_DestinationContract>
                    {
                        OperationType = ProcessingOperationType.UPDATE_PANTHEON,
                        RcId = rcSubjectId,
                        PantheonId = pantheonSubject.anQId,
                        ItemValue = new tRA_SetSubj_DestinationContract
                        {
                            code = rcSubject.code,
                            acBuyer = rcSubject.acBuyer,
                            acDept = rcSubject.acDept,
                            acName = rcSubject.name,
                            acSupplier = rcSubject.acSupplier,
                            acWarehouse = rcSubject.acWarehouse,
                            is_active = rcSubject.is_active,
                            is_vat = rcSubject.is_vat,
                            oib = oib_value,
                            street = rcSubject.street,
                            town = rcSubject.town,
                            zip_code = rcSubject.zip_code,
                            oib_prefix = oib_prefix,
                            countryISOCode = countryCode,
                            system_version_uts = rcSubject.system_version_uts
                        }
                    });

                    //Edit of PK on PA
                    //if primary key on Pantheon file has been modified, always update it on customer!
                    if (pkChanges.ContainsKey(pantheonSubject.anQId) &&
                        (pantheonSubject.code.TrimEnd() != rcSubject.code.TrimEnd())) 
                    {
                        // When Pantheon's key changed in the window and the right-trimmed codes
                        // differ, RC also gets the Pantheon code through a second item for the
                        // same subject that keeps the other RC fields. This item sends the unsplit
                        // RC oib with an empty prefix, and the caller puts it in the RC update
                        // list beside the Pantheon update.
                        dataToProcess.Add(new DataProcessingItem<tRA_SetSubj_DestinationContract>
                        {
                            OperationType = ProcessingOperationType.UPDATE_RC,
                            RcId = rcSubjectId,
                            PantheonId = pantheonSubject.anQId,
                            ItemValue = new tRA_SetSubj_DestinationContract
                            {
                                code = pantheonSubject.code,
                                acBuyer = rcSubject.acBuyer,
                                acDept = rcSubject.acDept,
                                acName = rcSubject.name,
                                acSupplier = rcSubject.acSupplier,
                                acWarehouse = rcSubject.acWarehouse,
                                is_active = rcSubject.is_active,
                                is_vat = rcSubject.is_vat,
                                oib = rcSubject.oib,
                                street = rcSubject.street,
                                oib_prefix = "",
                                town = rcSubject.town,
                                zip_code = rcSubject.zip_code,
                                countryISOCode = countryCode,
                                system_version_uts = rcSubject.system_version_uts
                            }
                        });
                    }
                }
            }
            // customer is deleted on pa: deactivate it in rc
            foreach (int pantheonSubjectId in deletedPantheonSubjects.Keys)
            {
                // Emits a delete only when the deleted id is mapped, its RC row was loaded for
                // this page and is_active is not N; the item carries only ids, with an empty
                // contract.
                if (pantheonIdRCMap.TryGetValue(pantheonSubjectId, out int rcSubjectId) && rcSubjectsDict.TryGetValue(rcSubjectId, out tRA_SetSubj rcSubject) && rcSubject.is_active != "N")
                {
                    dataToProcess.Add(new DataProcessingItem<tRA_SetSubj_DestinationContract>
                    {
                        OperationType = ProcessingOperationType.DELETE_RC,
                        RcId = rcSubjectId,
                        PantheonId = pantheonSubjectId,
                        ItemValue = new tRA_SetSubj_DestinationContract()
                    });
                }
            }
            return dataToProcess;
        }


        /// <summary>
        /// Merges rc data into pantheon data
        ///    &&
        /// Performs growing list insert of rc customers into pantheon
        /// </summary>
        /// <param name="rcSubjects">rc site data</param>
        /// <param name="pantheonSubjects">pantheon site data</param>
        /// <returns></returns>
        private IEnumerable<DataProcessingItem<tRA_SetSubj_DestinationContract>> _mergeSubjectsRcToPa(DateTime synchronizationIntervalStartTime,
                                                                                                    IEnumerable<tRA_SetSubj> rcSubjects,
                                                                                                    IEnumerable<tRA_SetSubj_DestinationContract> pantheonSubjects,
                                                                                                    IEnumerable<tRA_SyncDataMapping> dataMap,
                                                                                                    IEnumerable<tRA_SetCountry> countries)
        {
            // rcId - pantheonId dict
            Dictionary<int, int> rcIdPantheonMap = dataMap.ToDictionary(m => m.local_id, m => m.pantheon_id);

            // anQId : customer dict
            Dictionary<int, tRA_SetSubj_DestinationContract> pantheonSubjectsDict = pantheonSubjects.ToDictionary(s => s.anQId, s => s);

            List<DataProcessingItem<tRA_SetSubj_DestinationContract>> dataToProcess = new List<DataProcessingItem<tRA_SetSubj_DestinationContract>>();

            // Per RC subject: an unmapped one gives INSERT_PANTHEON with PantheonId 0, and a
            // mapped, loaded one gives UPDATE_PANTHEON only when its RC version is strictly newer.
            // Equal or older RC versions give nothing, leaving Pantheon-newer changes to phase
            // one. Example: RC 300 against Pantheon 250 gives an update, and RC 250 against
            // Pantheon 300 gives nothing.
            foreach (tRA_SetSubj rcSubject in rcSubjects)
            {
                // 0 again means no mapping; rcIdPantheonMap needs unique local_id values or
                // ToDictionary throws.
                int pantheonSubjectId = rcIdPantheonMap.ContainsKey(rcSubject.partner_id) ? rcIdPantheonMap[rcSubject.partner_id] : 0;

                // customer is deleted on pa: skip it, inserting it again would map the rc subject twice
                if (pantheonSubjectId != 0 && !pantheonSubjectsDict.ContainsKey(pantheonSubjectId)) { continue; }

                tRA_SetSubj_DestinationContract pantheonSubject = pantheonSubjectId == 0 ? null : pantheonSubjectsDict[pantheonSubjectId];

                // Same oib split as in _mergeSubjectsPaToRc; the Pantheon prefix fallback can
                // apply only to mapped subjects.
                string oib = rcSubject.oib;
                string oib_prefix = null;
                string oib_value = rcSubject.oib;
                if (oib != null && oib.Trim() != "" && oib.Take(2).All(char.IsLetter)) {
                    oib_prefix = new string(oib.Take(2).ToArray());
                    oib_value = new string(oib.Skip(2).ToArray());
                }
                if (oib_prefix == null && pantheonSubject != null && pantheonSubject.oib_prefix != null && pantheonSubject.oib_prefix.Trim() != "") {
                    oib_prefix = pantheonSubject.oib_prefix;
                }
                // Null when none of the countries loaded for this page has the RC subject's
                // country id.
                string countryCode = countries.Where(c => c.anCountryId == rcSubject.anCountryId).Select(c => c.acCountryCode).FirstOrDefault();

                if (pantheonSubject == null)
                {
                    // RcId is kept both on the item and on the contract; the caller matches the
                    // new Pantheon row back by code to write its mapping.
                    dataToProcess.Add(new DataProcessingItem<tRA_SetSubj_DestinationContract>
                    {
                        OperationType = ProcessingOperationType.INSERT_PANTHEON,
                        RcId = rcSubject.partner_id,
                        PantheonId = 0,
                        ItemValue = new tRA_SetSubj_DestinationContract
                        {
                            code = rcSubject.code,
                            acBuyer = rcSubject.acBuyer,
                            acDept = rcSubject.acDept,
                            acName = rcSubject.name,
                            acSupplier = rcSubject.acSupplier,
                            acWarehouse = rcSubject.acWarehouse,
                            is_active = rcSubject.is_active,
                            is_vat = rcSubject.is_vat,
                            oib = oib_value,
                            street = rcSubject.street,
                            oib_prefix = oib_prefix,
                            zip_code = rcSubject.zip_code,
                            town = rcSubject.town,
                            PantheonId = 0,
                            anQId = 0,
                            RcId = rcSubject.partner_id,
                            countryISOCode = countryCode,
                            system_version_uts = rcSubject.system_version_uts
                        }
                    });

                    continue;
                }

                // rc version and paVersion are the same - do not have to merge anything
                if (rcSubject.system_version_uts == pantheonSubject.system_version_uts) { continue; }

                // RC version is newer - update PA
                else if (rcSubject.system_version_uts > pantheonSubject.system_version_uts)
                {
                    // updated rc subject
                    dataToProcess.Add(new DataProcessingItem<tRA_SetSubj_DestinationContract>
                    {
                        OperationType = ProcessingOperationType.UPDATE_PANTHEON,
                        RcId = rcSubject.partner_id,
                        PantheonId = pantheonSubjectId,
                        ItemValue = new tRA_SetSubj_DestinationContract
                        {
                            code = rcSubject.code,
                            acBuyer = rcSubject.acBuyer,
                            acDept = rcSubject.acDept,
                            acName = rcSubject.name,
                            acSupplier = rcSubject.acSupplier,
                            acWarehouse = rcSubject.acWarehouse,
                            is_active = rcSubject.is_active,
                            is_vat = rcSubject.is_vat,
                            oib = oib_value,
                            street = rcSubject.street,
                            anQId = pantheonSubjectId,
                            RcId = rcSubject.partner_id,
                            PantheonId = pantheonSubjectId,
                            town = rcSubject.town,
                            zip_code = rcSubject.zip_code,
                            oib_prefix = oib_prefix,
                            countryISOCode = countryCode,
                            system_version_uts = rcSubject.system_version_uts
                        }
                    });
                }
            }
            return dataToProcess;
        }

        /// <summary>
        /// Maps unmapped rc subjects to pantheon subjects with the same code, loaded in batches
        /// </summary>
        private async Task _initializeSubjectsDataMap(string rcConnectionString, string pantheonConnectionString, int masterSiteId, int localSiteId, DateTime to, int build, int revision)
        {
            // Lower bound paired with to, which is the sync's current time, when listing unmapped
            // RC subjects.
            DateTime from = new DateTime(1990,1,1);

            // Collects matches from every batch and is written once at the end, so a collision
            // thrown in any batch leaves nothing stored.
            List<tRA_SyncDataMapping> mappingToInsert = new List<tRA_SyncDataMapping>();

            //Load all unmapped subjects from RC in order to have but subject codes that are not mapped.
            RcDataMappingRepository dataMapRepository = new RcDataMappingRepository(rcConnectionString, localSiteId, masterSiteId);

            // RC subjects without a mapping within from and to, each with its RC id and code.
            IEnumerable<RowIdCodeData> unmappedRcSubjects = await dataMapRepository.GetUnmappedConceptRowIdCodes(Concepts.Subjects, from, to);

            List<string> allUnmappedSubjectCodes = unmappedRcSubjects.Select(ud => ud.Code).ToList();

            //Check if there are matching pantheon subjects

            Encryption.PantheonEncryptor pe = Encryption.PantheonEncryptor.GenerateEncryptor();
            string encryptedPantheonConnectionString = pe.Encrypt(pantheonConnectionString);

            // Codes are looked up in Pantheon CODE_ID_MAP_BATCH_SIZE at a time.
            var unmappedRcSubjectCodeBatches = allUnmappedSubjectCodes.Batch(CODE_ID_MAP_BATCH_SIZE);

            foreach (IEnumerable<string> unmappedRcSubjectCodesBatch in unmappedRcSubjectCodeBatches) {
                // A null reply is treated as no matches for this batch.
                IEnumerable<RowIdCodeData> unmappedPaSubjects = await apiClient.GetSubjectsMapByCodes(encryptedPantheonConnectionString, masterSiteId, build, revision, unmappedRcSubjectCodesBatch);
                // Keys are right-trimmed codes; two Pantheon rows with the same trimmed code make
                // ToDictionary throw ArgumentException, which process does not catch.
                Dictionary<string, int> unmappedPaSubjectsDict = unmappedPaSubjects != null
                    ? unmappedPaSubjects.ToDictionary(up => up.Code.TrimEnd(), up => up.Id)
                    : new Dictionary<string, int>();

                int[] pantheonIds = unmappedPaSubjectsDict.Values.ToArray();
                if (pantheonIds.Any()) {
                    // If any matched Pantheon id already has a mapping, linking it again would
                    // give one Pantheon subject two RC rows, so the method throws; process logs
                    // the listed codes and ids and returns -1 without syncing.
                    IEnumerable<tRA_SyncDataMapping> duplicateDataMap = await dataMapRepository.GetDataMappingForTable("tRA_SetSubj", localIds: null, pantheonIds: pantheonIds);
                    if (duplicateDataMap.Any()) {
                        List<string> duplicateKeyIds = unmappedPaSubjects.Join(duplicateDataMap,
                                    u => u.Id,
                                    l => l.pantheon_id,
                                    (u, s) => $"acSubject: {u.Code.TrimEnd()} RCid: {s.local_id} PAid: {s.pantheon_id}").ToList();
                        string duplicateKeyIdsMessage = String.Join(", ", duplicateKeyIds);
                        throw new InvalidOperationException($"Error: Possible key colision while mapping subjects: {duplicateKeyIdsMessage}");
                    }
                }

                // Scans every unmapped RC subject, not just this batch, but only codes present in
                // this batch's dictionary are added; RC codes are right-trimmed too, so an RC code
                // C100 followed by spaces matches Pantheon C100.
                foreach (RowIdCodeData rcSubject in unmappedRcSubjects) {
                    string rcSubjectCode = rcSubject.Code.TrimEnd();
                    if (unmappedPaSubjectsDict.ContainsKey(rcSubjectCode)) {
                        mappingToInsert.Add(new tRA_SyncDataMapping
                        {
                            local_id = rcSubject.Id,
                            pantheon_id = unmappedPaSubjectsDict[rcSubjectCode],
                            table_name = Subjects.TableName
                        });
                    }
                }
            }

            // Nothing is written when no code matched.
            if (mappingToInsert.Any())
            {
                await dataMapRepository.InsertDataMapping(mappingToInsert);
            }
        }
    }
}
