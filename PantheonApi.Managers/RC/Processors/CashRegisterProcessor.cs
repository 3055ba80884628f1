/*
 * Sends cash registers, with their payment items and invoices, from an RC database to the Pantheon
 * side through RcApiClient. process hands off to _transferCashRegisters. That method reads
 * registers from RcCashRegisterRepository in pages of up to 500, loads the items for each page,
 * and groups registers into transfer batches sized by a running count of registers plus items.
 * Each batch goes to TransferCashRegisters with an encrypted Pantheon connection string and the
 * build and revision from the last sync status, and any per-record errors in the response are
 * written to the master repository's sync error log. The method returns how many registers were
 * sent.
 */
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

namespace PantheonApi.Managers.RC.Processors
{
    public class CashRegisterProcessor
    {
        private RcMasterRepository _rcMasterRepository;
        private RcApiClient apiClient;

        /// <summary>
        /// Page size for reading registers from the RC database; the transfer batch size below
        /// limits registers plus items, not registers alone.
        /// </summary>
        private static readonly int CASH_REGISTER_LOAD_BATCH_SIZE = 500;
        private static readonly int CASH_REGISTER_TRANSFER_BATCH_SIZE = 500;

        public CashRegisterProcessor(RcMasterRepository rcMasterRepository, RcApiClient apiClient)
        {
            _rcMasterRepository = rcMasterRepository;
            this.apiClient = apiClient;
        }

        /// <summary>
        /// Passes every argument unchanged to _transferCashRegisters.
        /// </summary>
        public async Task<int> process(
            int masterSiteId,
            int localSiteId,
            DateTime lastSynchronizationTime,
            DateTime currentTime,
            DateTime invoiceStartTime,
            vRA_LastSyncStatus lastSyncStatus,
            string pantheonConnectionString,
            string rcConnectionString)
        {
            return await _transferCashRegisters(
                masterSiteId,
                localSiteId,
                lastSynchronizationTime,
                currentTime,
                invoiceStartTime,
                lastSyncStatus,
                pantheonConnectionString,
                rcConnectionString
                );
        }

        /// <summary>
        /// Loops until a page comes back empty; the returned count includes registers from batches
        /// whose response reported errors.
        /// </summary>
        private async Task<int> _transferCashRegisters(
            int masterSiteId,
            int localSiteId,
            DateTime lastSynchronizationTime,
            DateTime currentTime,
            DateTime invoiceStartTime,
            vRA_LastSyncStatus lastSyncStatus,
            string pantheonConnectionString,
            string rcConnectionString)
        {
            // A repository scoped to the local and master site ids, created on each call from the
            // RC connection string.
            var rcCashRegisterRepository = new RcCashRegisterRepository(rcConnectionString, localSiteId, masterSiteId);

            int skipCashRegisterBatch = 0;
            int takeCashRegisterBatch = CASH_REGISTER_LOAD_BATCH_SIZE;
            int numberOfTransferredCashRegisters = 0;

            // First page of up to 500 registers, queried with the sync window and
            // invoiceStartTime, starting at offset 0.
            var cashRegisters = await rcCashRegisterRepository.GetCashRegistersToTransferAsync(
                                        lastSynchronizationTime,
                                        currentTime,
                                        skipCashRegisterBatch,
                                        takeCashRegisterBatch,
                                        invoiceStartTime);

            while (cashRegisters.Any())
            {
                var cashRegisterIds = cashRegisters.Select(cr => cr.journal_id);
                // Items for the whole page are loaded in one call and matched to their registers
                // by journal_id below.
                var cashRegisterItems = await rcCashRegisterRepository.GetCashRegisterItemsToInsertAsync(cashRegisterIds);

                int transferThreshold = CASH_REGISTER_TRANSFER_BATCH_SIZE;
                var cashRegistersToTransfer = new List<Rc_tRA_CashReg>();
                int i = 0;

                // The queue shows when the page's last register has been taken, so the final
                // partial batch is still sent.
                var cashRegisterQueue = new Queue<tRA_CashReg_Sync>(cashRegisters);

                while (cashRegisterQueue.Any())
                {
                    var inCashRegister = cashRegisterQueue.Dequeue();
                    // Scans every item loaded for the page to find this register's items.
                    var items = cashRegisterItems.Where(ii => ii.journal_id == inCashRegister.journal_id).ToList();

                    // A register weighs one plus its item count; invoices add nothing.
                    i += 1 /*cash reg*/ + items.Count() /*items*/ ;

                    cashRegistersToTransfer.Add(new Rc_tRA_CashReg() {
                        AcDocType = inCashRegister.acDocType,
                        EndUts = inCashRegister.end_uts,
                        JournalId = inCashRegister.journal_id,
                        TotalRevenue = inCashRegister.total_revenue,
                        JournalNum = inCashRegister.anJournalNum,
                        Items = items.Select(regItem => new Rc_tRA_CashRegItem() {
                            JournalId = regItem.journal_id,
                            EndUts = regItem.end_uts,
                            PaymentTypeCode = regItem.payment_type_code,
                            PaymentTypeId = regItem.payment_type_id,
                            SiteId = regItem.site_id,
                            TotalAmount = regItem.total_amount,
                        }),
                        Invoices = inCashRegister.Invoices.Select(cri => new Rc_tRA_CashRegInvoice() {
                            AcDocType = cri.acDocType,
                            InvoiceId = cri.invoice_id,
                            InvoiceRef = cri.invoice_ref,
                            InvoiceUts = cri.invoice_uts
                        })
                    });

                    // Sends once the weight passes the threshold or the page runs out. With four
                    // items per register, i is 500 after 100 registers and 505 after the 101st, so
                    // each batch holds 101 registers. A batch never spans two pages.
                    if (i > transferThreshold || !cashRegisterQueue.Any())
                    {
                        string encryptedConnectionString = Encryption.PantheonEncryptor.GenerateEncryptor().Encrypt(pantheonConnectionString);

                        //send data to server here
                        DataTransferResponse response = await this.apiClient.TransferCashRegisters(
                            encryptedConnectionString,
                            masterSiteId,
                            lastSyncStatus.build,
                            lastSyncStatus.revision,
                            cashRegistersToTransfer);

                        if (response.HasAnyErrors)
                        {
                            // Each error key becomes referred_id, and its messages are joined with
                            // commas into data, stamped with currentTime and the master site id.
                            var errorLogData = response.Errors
                                                       .Select(error => new tRA_SyncErrorData()
                                                       {
                                                           created = currentTime,
                                                           data = string.Join(",", error.Value.ErrorMessages),
                                                           message = "Error transferring cash registers.",
                                                           referred_id = error.Key,
                                                           site_id = masterSiteId,
                                                           type = ErrorDataType.Error.ToString()
                                                       });

                            await this._rcMasterRepository.InsertMultipleSyncErrorDataLog(errorLogData);
                        }

                        // Counted whether or not the response had errors; the list and weight are
                        // then reset so the next batch starts empty.
                        numberOfTransferredCashRegisters += cashRegistersToTransfer.Count();
                        cashRegistersToTransfer.Clear();
                        i = 0;
                    }
                }

                // GET BATCH OF CASH REGISTERS OUT OF LOOP
                skipCashRegisterBatch += cashRegisters.Count();

                // The next page starts after all rows read so far, stepping by the size of the
                // page just processed.
                cashRegisters = await rcCashRegisterRepository.GetCashRegistersToTransferAsync(
                                        lastSynchronizationTime,
                                        currentTime,
                                        skipCashRegisterBatch,
                                        takeCashRegisterBatch,
                                        invoiceStartTime);
            }

            return numberOfTransferredCashRegisters;
        }
    }
}
