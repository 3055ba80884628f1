/*
 * Copies invoices from an RC database to a Pantheon site through RcApiClient, reading them in
 * pages of five. process hands off to _transferInvoices. For each page it loads the invoices'
 * items and payments, plus those of the invoices that cancel them, and builds id and code maps
 * through RcInvoicesDependencies. It then turns each invoice into an Rc_tRA_Move and sends the
 * accumulated models whenever a row count passes a threshold or the page runs out. A mapping-setup
 * exception, a product with no Pantheon mapping, or an API error is logged through the master
 * repository and ends the run with a failure code. ProcessInvoicePayments adds a negative payment
 * row for each cash return before mapping.
 */
using PantheonApi.Common;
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
    /// <summary>
    /// Holds the master repository, used only for error logging here, and the API client, which is
    /// passed to dependency initialization and used to send each batch.
    /// </summary>
    public class InvoiceProcessor
    {
        /// <summary>
        /// A batch is sent once its running count of invoice, item and payment rows exceeds this
        /// value, so a batch can pass it by one invoice's rows: a count of 48 plus an invoice with
        /// 3 items and 2 payments (6 rows) gives 54 and triggers a send.
        /// </summary>
        private static readonly int INVOICE_TRANSFER_BATCH_SIZE = 50;
        private RcMasterRepository _rcMasterRepository;
        private RcApiClient apiClient;

        public InvoiceProcessor(RcMasterRepository rcMasterRepository, RcApiClient apiClient)
        {
            _rcMasterRepository = rcMasterRepository;
            this.apiClient = apiClient;
        }

        /// <summary>
        /// Returns the number of invoices sent, ResponseCodes.TRANSFER_FAILED when dependency setup
        /// throws, or -1 on a missing product mapping or an API error; batches sent before a
        /// failure stay transferred even though the count is not returned.
        /// </summary>
        public async Task<int> process(int masterSiteId, int localSiteId, DateTime lastSynchronizationTime, DateTime currentTime, DateTime invoiceStartTime, vRA_LastSyncStatus lastSyncStatus, string pantheonConnectionString, string rcConnectionString)
        {
            return await _transferInvoices(masterSiteId, localSiteId, lastSynchronizationTime, currentTime, invoiceStartTime, lastSyncStatus, pantheonConnectionString, rcConnectionString);
        }

        private async Task<int> _transferInvoices(int masterSiteId, int localSiteId, DateTime lastSynchronizationTime, DateTime currentTime, DateTime invoiceStartTime, vRA_LastSyncStatus lastSyncStatus, string pantheonConnectionString, string rcConnectionString)
        {
            // The repository is bound to both the local and master site ids, so every query below
            // runs for that site pair.
            RcInvoiceRepository rcInvoicesRepository = new RcInvoiceRepository(rcConnectionString, localSiteId, masterSiteId);
            // Paging state: the skip grows by the size of each page read, and the take is fixed at
            // five invoices per page.
            var skipInvoiceBatch = 0;
            var takeInvoiceBatch = 5;
            var numberOfTransferredInvoices = 0;

            // The Pantheon connection string is encrypted once and the same encrypted value is
            // passed to dependency initialization and to every TransferInvoices call.
            Encryption.PantheonEncryptor pantheonEncryptor = Encryption.PantheonEncryptor.GenerateEncryptor();
            var encryptedPantheonConnectionString = pantheonEncryptor.Encrypt(pantheonConnectionString);

            // The outer loop runs until this query returns an empty page.
            IEnumerable<tRA_Move_Sync> invoices = await rcInvoicesRepository.GetInvoicesToTransferAsync(lastSynchronizationTime, currentTime, skipInvoiceBatch, takeInvoiceBatch, invoiceStartTime);

            while (invoices.Any())
            {
                // The ids of cancelling invoices are added so their items and payments arrive in
                // the same two queries; the cancelled-invoice branch below relies on finding them
                // in these lists.
                var invoiceIds = invoices.Select(tempInvoice => tempInvoice.invoice_id).ToList();
                invoiceIds.AddRange(invoices.Where(ii => ii.canceled_by_invoice_id.HasValue && ii.canceled_by_invoice_id.Value > 0).Select(ii => ii.canceled_by_invoice_id.Value));

                IEnumerable<tRA_MoveItem_Sync> invoiceItems = await rcInvoicesRepository.GetInvoiceItemsToInsertAsync(invoiceIds);
                IEnumerable<tRA_MoveCash_Sync> invoicePayments = await rcInvoicesRepository.GetInvoicePaymentsToInsertAsync(invoiceIds);
                // Payments are expanded before dependencies are built, so the added return rows go
                // through the same payment-type mapping as the originals.
                invoicePayments = ProcessInvoicePayments(invoicePayments);

                var transferThreshold = INVOICE_TRANSFER_BATCH_SIZE;

                List<Rc_tRA_Move> invoicesToTransfer = new List<Rc_tRA_Move>();
                var totalBatchItems = 0;
                // The queue drives the inner loop, and its emptiness also forces the final send,
                // so every page is fully flushed and a batch never spans two pages.
                Queue<tRA_Move_Sync> invoiceQueue = new Queue<tRA_Move_Sync>(invoices);

                // Dependencies are rebuilt for each page from that page's invoices, items and
                // payments, using the build and revision recorded in the last sync status.
                RcSynchronizationManager.RcInvoicesDependencies rcInvoiceDependencies = new RcSynchronizationManager.RcInvoicesDependencies();
                try
                {
                    // The catch order matters: InvalidOperationException is logged as QUEUE_ADD,
                    // and any other exception falls to the general handler and is logged as
                    // MAPPING with a "Mapping: " prefix.
                    await rcInvoiceDependencies.Initialize(encryptedPantheonConnectionString, rcConnectionString, localSiteId, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, apiClient, invoices, invoiceItems, invoicePayments);
                }
                catch (InvalidOperationException ex)
                {
                    await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.QUEUE_ADD, ex.Message, null, ex.StackTrace);
                    return ResponseCodes.TRANSFER_FAILED;
                }
                catch (Exception ex)
                {
                    await _rcMasterRepository.InsertSyncErrorDataLog(masterSiteId, ErrorDataType.MAPPING, "Mapping: " + ex.Message, null, ex.StackTrace);
                    return ResponseCodes.TRANSFER_FAILED;
                }

                while (invoiceQueue.Any())
                {
                    var invoice = invoiceQueue.Dequeue();
                    // Per-invoice rows are filtered out of the page-level lists by invoice id.
                    var tempInvoiceItems = invoiceItems.Where(ii => ii.invoice_id == invoice.invoice_id).ToList();
                    var tempInvoicePayments = invoicePayments.Where(ip => ip.invoice_id == invoice.invoice_id).ToList();

                    // The check walks every item loaded for the page, including cancelling
                    // invoices' items, and returns -1 on the first product without a Pantheon
                    // code; anything gathered in invoicesToTransfer but not yet sent is dropped.
                    foreach (tRA_MoveItem_Sync item in invoiceItems)
                    {
                        if (!rcInvoiceDependencies.ProductRcIdToPaCodeMap.ContainsKey(item.RcProductId))
                        {
                            string msg = "ERROR INVOICES TRANSFER RC -> PA: " + item.invoice_ref + " id: " + item.invoice_id +
                                "\nMissing Ident on PA site used in RC invoice. Item name: " + item.product_name + " RC id: " + item.RcProductId;
                            await _rcMasterRepository.InsertSyncErrorLog(masterSiteId, "Invoices transfer RC -> PA error.", msg, currentTime);
                            return -1;
                        }
                    }

                    // An invoice counts as cancelled only when is_canceled is "Y" in any letter
                    // case and it names a positive cancelling invoice id; a "Y" with no such id is
                    // sent as not cancelled.
                    var isCanceled = invoice.is_canceled.ToUpper() == "Y" && invoice.canceled_by_invoice_id.HasValue && invoice.canceled_by_invoice_id.Value > 0;
                    List<tRA_MoveItem_Sync> tempCancelInvoiceItems = new List<tRA_MoveItem_Sync>();
                    List<tRA_MoveCash_Sync> tempCancelInvoicePayments = new List<tRA_MoveCash_Sync>();
                    if (isCanceled)
                    {
                        // These come from the page-level lists, filled because the cancelling ids
                        // were added to the query ids.
                        tempCancelInvoiceItems = invoiceItems.Where(ii => ii.invoice_id == invoice.canceled_by_invoice_id.Value).ToList();
                        tempCancelInvoicePayments = invoicePayments.Where(ip => ip.invoice_id == invoice.canceled_by_invoice_id.Value).ToList();
                    }

                    // Each invoice weighs one row plus its items and payments; an invoice with 2
                    // items and 1 payment adds 4.
                    totalBatchItems += 1 + tempInvoiceItems.Count() + tempInvoicePayments.Count();

                    if (isCanceled)
                    {
                        // The leading plus is unary, so this adds one row for the cancelling
                        // invoice and its rows: the same 2-item, 1-payment shape adds another 4,
                        // for 8 in total.
                        totalBatchItems += +1 + tempCancelInvoiceItems.Count() + tempCancelInvoicePayments.Count();
                    }

                    // Without a positive RC subject id, the subject stays 0 with a null code; with
                    // one, both dictionary lookups must succeed or a KeyNotFoundException escapes,
                    // since this code is outside the try block.
                    int subjectId = 0;
                    string subjectCode = null;
                    if (invoice.RcSubjectId.HasValue && invoice.RcSubjectId.Value > 0)
                    {
                        subjectId = rcInvoiceDependencies.SubjectsRcToPaIdMap[invoice.RcSubjectId.Value];
                        subjectCode = rcInvoiceDependencies.SubjectsPaIdToCodeMap[subjectId];
                    }

                    int cancelSubjectId = 0;
                    string cancelSubjectCode = null;
                    if (isCanceled)
                    {
                        // For a cancelled invoice this dereferences CancelledByInvoice, so the
                        // repository row must carry the cancelling invoice.
                        if (invoice.CancelledByInvoice.RcSubjectId.HasValue && invoice.CancelledByInvoice.RcSubjectId.Value > 0)
                        {
                            cancelSubjectId = rcInvoiceDependencies.SubjectsRcToPaIdMap[invoice.CancelledByInvoice.RcSubjectId.Value];
                            cancelSubjectCode = rcInvoiceDependencies.SubjectsPaIdToCodeMap[cancelSubjectId];
                        }
                    }

                    // Items and Payments are lazy LINQ Select sequences; their lookups run only
                    // when the sequences are enumerated, which happens after this point, so a
                    // missing unit, tax or payment mapping throws at that later time.
                    invoicesToTransfer.Add(new Rc_tRA_Move()
                    {
                        PantheonSubjectCode = subjectCode,
                        PantheonSubjectId = subjectId,
                        AcDocType = invoice.acDocType,
                        InvoiceId = invoice.invoice_id,
                        InvoiceRef = invoice.invoice_ref,
                        InvoiceUts = invoice.invoice_uts,
                        JirCode = invoice.jir_code,
                        SubjectCode = subjectCode,
                        TotalAmount = invoice.total_amount,
                        TotalAmountWithTax = invoice.total_amount_with_tax,
                        TotalTax = invoice.total_tax,
                        VersionUts = invoice.version_uts,
                        ZkiCode = invoice.zki_code,
                        AcType = invoice.acType,
                        Items = tempInvoiceItems.Select(ii =>
                        {
                            // Each item resolves its measurement unit, product and tax group from
                            // RC ids to Pantheon ids or codes; a missing key throws when the
                            // sequence is enumerated.
                            var unitId = rcInvoiceDependencies.MeasurementUnitsRcToPaIdMap[ii.RcMeasurementUnitId];
                            var unitCode = rcInvoiceDependencies.MeasurementUnitsRcIdToPaCodeMap[ii.RcMeasurementUnitId];
                            var productId = rcInvoiceDependencies.ProductRcToPaIdMap[ii.RcProductId];
                            var productCode = rcInvoiceDependencies.ProductRcIdToPaCodeMap[ii.RcProductId];
                            var taxCode = rcInvoiceDependencies.ItemTaxesRcIdToPaCodeMap[ii.RcTaxGroupId];
                            return new Rc_tRA_MoveItem()
                            {
                                DiscountFactor = ii.discount_factor,
                                InvoiceId = ii.invoice_id,
                                InvoiceItemId = ii.invoice_item_id,
                                InvoiceRef = ii.invoice_ref,
                                InvoiceUts = ii.invoice_uts,
                                MeasureRef = ii.measure_ref,
                                MeasurePantheonCode = unitCode,
                                OriginalPriceWithTax = ii.original_price_with_tax,
                                PriceFee = ii.original_price_fee,
                                Price = ii.price - ii.original_price_fee,
                                PriceWithTax = ii.price_with_tax,
                                ProductCode = productCode,
                                ProductName = ii.product_name,
                                Quantity = ii.quantity,
                                TaxGroupCode = taxCode,
                                TotalTaxFactor = ii.total_tax_factor,
                                PantheonMeasurementUnitCode = unitCode,
                                PantheonMeasurementUnitId = unitId,
                                PantheonProductCode = productCode,
                                PantheonProductId = productId,
                                PantheonTaxCode = taxCode
                            };
                        }),
                        Payments = tempInvoicePayments.Select(ip =>
                        {
                            // Payment type is resolved by RC payment type id, including the return
                            // rows added by ProcessInvoicePayments, which copy their source's
                            // type.
                            var methodId = rcInvoiceDependencies.PaymentMethodsRcToPaIdMap[ip.RcPaymentTypeId];
                            var methodCode = rcInvoiceDependencies.PaymentMethodsRcIdToPaCodeMap[ip.RcPaymentTypeId];
                            return new Rc_tRA_MoveCash()
                            {
                                PantheonPaymentTypeCode = methodCode,
                                PantheonPaymentTypeId = methodId,
                                Amount = ip.amount,
                                InvoiceId = ip.invoice_id,
                                InvoicePaymentTypeId = ip.invoice_payment_type_id,
                                PaymentTypeCode = methodCode,
                                PaymentTypeId = ip.payment_type_id
                            };
                        }),
                        CancelledByInvoiceId = invoice.canceled_by_invoice_id,
                        IsCancelled = isCanceled,
                        CancelledByInvoice = isCanceled ? new Rc_tRA_Move()
                        {
                            PantheonSubjectCode = cancelSubjectCode,
                            PantheonSubjectId = cancelSubjectId,
                            AcDocType = invoice.CancelledByInvoice.acDocType,
                            InvoiceId = invoice.CancelledByInvoice.invoice_id,
                            InvoiceRef = invoice.CancelledByInvoice.invoice_ref,
                            InvoiceUts = invoice.CancelledByInvoice.invoice_uts,
                            JirCode = invoice.CancelledByInvoice.jir_code,
                            SubjectCode = subjectCode,
                            TotalAmount = invoice.CancelledByInvoice.total_amount,
                            TotalAmountWithTax = invoice.CancelledByInvoice.total_amount_with_tax,
                            TotalTax = invoice.CancelledByInvoice.total_tax,
                            VersionUts = invoice.CancelledByInvoice.version_uts,
                            ZkiCode = invoice.CancelledByInvoice.zki_code,
                            AcType = invoice.CancelledByInvoice.acType,
                            Items = tempCancelInvoiceItems.Select(cii =>
                            {
                                // Cancelling invoice items are mapped exactly as the original's
                                // items, with the same lazy evaluation.
                                var unitId = rcInvoiceDependencies.MeasurementUnitsRcToPaIdMap[cii.RcMeasurementUnitId];
                                var unitCode = rcInvoiceDependencies.MeasurementUnitsRcIdToPaCodeMap[cii.RcMeasurementUnitId];
                                var productId = rcInvoiceDependencies.ProductRcToPaIdMap[cii.RcProductId];
                                var productCode = rcInvoiceDependencies.ProductRcIdToPaCodeMap[cii.RcProductId];
                                var taxCode = rcInvoiceDependencies.ItemTaxesRcIdToPaCodeMap[cii.RcTaxGroupId];
                                return new Rc_tRA_MoveItem()
                                {
                                    DiscountFactor = cii.discount_factor,
                                    InvoiceId = cii.invoice_id,
                                    InvoiceItemId = cii.invoice_item_id,
                                    InvoiceRef = cii.invoice_ref,
                                    InvoiceUts = cii.invoice_uts,
                                    MeasureRef = cii.measure_ref,
                                    MeasurePantheonCode = unitCode,
                                    OriginalPriceWithTax = cii.original_price_with_tax,
                                    PriceFee = cii.original_price_fee,
                                    Price = cii.price - cii.original_price_fee,
                                    PriceWithTax = cii.price_with_tax,
                                    ProductCode = productCode,
                                    ProductName = cii.product_name,
                                    Quantity = cii.quantity,
                                    TaxGroupCode = taxCode,
                                    TotalTaxFactor = cii.total_tax_factor,
                                    PantheonMeasurementUnitCode = unitCode,
                                    PantheonMeasurementUnitId = unitId,
                                    PantheonProductCode = productCode,
                                    PantheonProductId = productId,
                                    PantheonTaxCode = taxCode
                                };
                            }),
                            Payments = tempCancelInvoicePayments.Select(cip =>
                            {
                                var methodId = rcInvoiceDependencies.PaymentMethodsRcToPaIdMap[cip.RcPaymentTypeId];
                                var methodCode = rcInvoiceDependencies.PaymentMethodsRcIdToPaCodeMap[cip.RcPaymentTypeId];
                                return new Rc_tRA_MoveCash()
                                {
                                    PantheonPaymentTypeCode = methodCode,
                                    PantheonPaymentTypeId = methodId,
                                    Amount = cip.amount,
                                    InvoiceId = cip.invoice_id,
                                    InvoicePaymentTypeId = cip.invoice_payment_type_id,
                                    PaymentTypeCode = methodCode,
                                    PaymentTypeId = cip.payment_type_id
                                };
                            })
                        } : null
                    });

                    // Sends when the row count passes the threshold or when this was the page's
                    // last invoice.
                    if (totalBatchItems > transferThreshold || !invoiceQueue.Any())
                    {
                        var response = await apiClient.TransferInvoices(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, invoicesToTransfer);
                        // On any error, one log row is written per returned error, keyed by
                        // error.Key and carrying every RC invoice id in the batch, and the run
                        // stops with -1.
                        if (response.HasAnyErrors)
                        {
                            var invIds = invoicesToTransfer.Select(i => i.InvoiceId).ToList();
                            string errorData = "ERROR INVOICES TRANSFER RC -> PA, RcIds: [" + string.Join(",", invIds) + "] ||  ";
                            var responseErrors = response.Errors.Select(error => new tRA_SyncErrorData()
                            {
                                created = currentTime,
                                data = errorData + string.Join(",", error.Value.ErrorMessages),
                                message = "Invoices transfer RC -> PA error.",
                                referred_id = error.Key,
                                site_id = masterSiteId,
                                type = ErrorDataType.TRANSFER.ToString()
                            });
                            await _rcMasterRepository.InsertMultipleSyncErrorDataLog(responseErrors);
                            return -1;
                        }
                        // The sent count is added and the batch state is reset only after a send
                        // without errors.
                        numberOfTransferredInvoices += invoicesToTransfer.Count();
                        invoicesToTransfer.Clear();
                        totalBatchItems = 0;
                    }
                }
                // The skip advances by the number of invoices actually returned, so the next query
                // reads the page after this one.
                skipInvoiceBatch += invoices.Count();
                invoices = await rcInvoicesRepository.GetInvoicesToTransferAsync(lastSynchronizationTime, currentTime, skipInvoiceBatch, takeInvoiceBatch, invoiceStartTime);
            }

            // Reached only when every page was sent without errors.
            return numberOfTransferredInvoices;
        }

        /// <summary>
        /// Returns the original payments plus one extra row per payment with a positive return
        /// amount. The extra row copies the invoice and payment type and has a negated amount and
        /// an invoice_payment_type_id of 0. For example, 100 paid with 20 returned gives rows of
        /// 100 and -20, netting 80.
        /// </summary>
        private IEnumerable<tRA_MoveCash_Sync> ProcessInvoicePayments(IEnumerable<tRA_MoveCash_Sync> invoicePayments)
        {
            List<tRA_MoveCash_Sync> ipList = invoicePayments.ToList();
            // A null return_amount fails the greater-than-zero test, so GetValueOrDefault below
            // always sees a positive value. The filtered snapshot is taken from the source, so the
            // added rows are never revisited.
            foreach (tRA_MoveCash_Sync invPayment in invoicePayments.Where(ip => ip.return_amount > 0).ToList())
            {
                var returnAmountPayment = new tRA_MoveCash_Sync()
                {
                    invoice_payment_type_id = 0,
                    invoice_id = invPayment.invoice_id,
                    payment_type_id = invPayment.payment_type_id,
                    payment_type_code = invPayment.payment_type_code,
                    RcPaymentTypeId = invPayment.RcPaymentTypeId,
                    amount = -invPayment.return_amount.GetValueOrDefault(),
                };
                ipList.Add(returnAmountPayment);
            }
            return ipList;
        }
    }
}
