/*
 * Reads invoice headers, their line items and their payments from an SQL Server database through
 * Dapper so they can be transferred onward. Headers are loaded either by journal ids or by a
 * version-time window for the configured site, with optional paging. Line items and payments are
 * then loaded by the chosen invoice ids. Each method opens and disposes its own connection. On any
 * exception, each method logs the message under the master site id through RcMasterRepository and
 * returns null instead of throwing, so callers must treat null as a failure distinct from an empty
 * result.
 */
using Dapper;
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.Repositories.RcRepositories.Master;
using PantheonApi.Data.Repositories.Queries;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.RcRepositories
{
    /// <summary>
    /// Holds only a connection string and two site ids: _siteId filters the transfer query, while
    /// _masterSiteId is used only when writing error log entries.
    /// </summary>
    public class RcInvoiceRepository
    {
        private readonly string _connectionString;
        private readonly int _siteId;
        private readonly int _masterSiteId;

        private const string _SELECT_INVOICES_BY_CASH_REGISTERS_QUERY = 
        @"
            SELECT m.invoice_id, m.invoice_uts, dt.acDocType, m.invoice_ref, m.journal_id
            FROM [dbo].[tRA_Move] m
            LEFT JOIN [dbo].[tRA_SetDocType] dt ON m.[device_id] = dt.[anDevice_id] 
            WHERE m.journal_id IN @journalIds
            AND DATEPART(yyyy, invoice_uts) >= 2016 
            AND m.invoice_type = 'I' 
            AND dt.acType = 'M'; ";

        /// <summary>
        /// Appended to _INVOICES_SELECT_PREFIX to load specific invoices by id. It keeps the same
        /// two type/doc-type pairings as the transfer query but has no site, year, version or
        /// start-time filter.
        /// </summary>
        private const string _GET_INVOICES_BY_IDS_QUERY_SUFIX =
        @"
            WHERE m.invoice_id IN @invoiceIds 
            AND ((m.invoice_type = 'I' AND dt.acType = 'M') OR (m.invoice_type = 'Z' AND dt.acType = 'I')) ";

        /// <summary>
        /// Shared column list; the aliases (subject_code, RcSubjectId) exist because Dapper maps
        /// columns to tRA_Move_Sync properties by name.
        /// </summary>
        private readonly string _INVOICES_SELECT_PREFIX =
        @"
            SELECT 
                m.invoice_id, 
                m.invoice_uts, 
                m.total_amount, 
                m.total_tax, 
                m.total_amount_with_tax, 
                s.code AS subject_code, 
                s.partner_id as RcSubjectId,
                dt.acDocType, 
                m.invoice_ref, 
                m.zki_code, 
                m.jir_code, 
                m.version_uts, 
                m.canceled_by_invoice_id, 
                m.is_canceled, 
                dt.acType
            FROM [dbo].[tRA_Move] m
            LEFT JOIN [dbo].[tRA_SetSubj] s ON m.partner_id = s.partner_id
            LEFT JOIN [dbo].[tRA_SetDocType] dt ON m.[device_id] = dt.[anDevice_id] ";

        /// <summary>
        /// Version window is lastTransferTime &lt; version_uts &lt;= currentTime, so a row stamped
        /// exactly at lastTransferTime is skipped and one at currentTime is included. If each run's
        /// currentTime becomes the next lastTransferTime, runs neither overlap nor leave gaps. The
        /// ORDER BY gives the stable order that an appended paging clause depends on.
        /// </summary>
        private readonly string _INVOICES_SELECT_FOR_TRANSFER_WHERE_SUFIX =
        @"
            WHERE m.site_id = @siteId
            AND DATEPART(yyyy, invoice_uts) >= 2016 
            AND m.version_uts > @lastTransferTime
            AND m.version_uts <= @currentTime
            AND ((m.invoice_type = 'I' AND dt.acType = 'M') OR (m.invoice_type = 'Z' AND dt.acType = 'I'))
            AND m.invoice_uts >= @startingTime
            ORDER BY m.invoice_id ASC, m.version_uts ASC ";

        /// <summary>
        /// The derived table sums the factors of every tax in a tax group, so total_tax_factor is
        /// the group's combined rate; for example, taxes of 0.25 and 0.05 give 0.30. Because all
        /// joins are LEFT, an item with no matching product, unit or tax group is still returned,
        /// with nulls in those columns.
        /// </summary>
        private readonly string _SELECT_INVOICE_ITEMS_QUERY = 
        @"
            SELECT 
                m.invoice_id, 
                i.invoice_item_id, 
                m.invoice_ref, 
                m.invoice_uts, 
                si.code as product_code, 
                si.product_id AS RcProductId,
                i.product_name, 
                i.quantity, 
                i.measure_ref, 
                um.pantheon_code AS measure_pantheon_code,
                um.measure_id AS RcMeasurementUnitId, 
                i.price, i.price_with_tax, 
                i.original_price_with_tax, 
                i.original_price_fee,
                i.discount_factor, 
                ftg.ftTaxGroupId AS RcTaxGroupId,
                ftg.ftCode AS tax_group_code, 
                ftg.ftFactor AS total_tax_factor
            FROM [dbo].[tRA_MoveItem] i 
            LEFT JOIN [dbo].[tRA_Move] m ON i.invoice_id = m.invoice_id
            LEFT JOIN [dbo].[tRA_SetItem] si ON i.product_id = si.product_id
            LEFT JOIN [dbo].[tRA_SetUM] um ON i.measure_ref = um.measure_ref
            LEFT JOIN (SELECT tg.site_id ftSiteId, tg.tax_group_id ftTaxGroupId, tg.pantheon_code ftCode, SUM(factor) ftFactor
			            FROM [dbo].[tRA_SetTaxGroup] tg
			            LEFT JOIN [dbo].[tRA_SetTaxGroupTax] tgt ON tgt.tax_group_id = tg.tax_group_id
			            LEFT JOIN [dbo].[tRA_SetTax] t ON tgt.tax_id = t.tax_id
			            GROUP BY tg.site_id, tg.tax_group_id, tg.pantheon_code) ftg ON ftg.ftTaxGroupId = i.tax_group_id ";

        private readonly string _GET_INVOICE_ITEMS_TRANSFER_WHERE_CLAUSE =
        @"
            WHERE m.invoice_id IN @invoiceIds ";

        /// <summary>
        /// payment_type_id is selected twice so Dapper fills both payment_type_id and
        /// RcPaymentTypeId from the same column.
        /// </summary>
        private readonly string _SELECT_INVOICE_PAYMENTS_QUERY = 
        @"
            SELECT 
                mc.invoice_payment_type_id, 
                mc.invoice_id, 
                mc.amount, 
                mc.return_amount, 
                mc.payment_type_id, 
                mc.payment_type_id AS RcPaymentTypeId,
                pm.pantheon_code AS payment_type_code
            FROM [dbo].[tRA_MoveCash] mc
            LEFT JOIN [dbo].[tRA_SetPayMet] pm ON mc.payment_type_id = pm.payment_type_id ";

        private readonly string _GET_INVOICE_PAYMENTS_TRANSFER_WHERE_CLAUSE =
        @"
            WHERE mc.invoice_id IN @invoiceIds ";

        /// <summary>
        /// Only stores the values; no connection is opened until a query method runs.
        /// </summary>
        public RcInvoiceRepository(string connectionString, int siteId, int masterSiteId)
        {
            _connectionString = connectionString;
            _siteId = siteId;
            _masterSiteId = masterSiteId;
        }

        /// <summary>
        /// Returns the header rows for the given journals, an empty list when none are given, or
        /// null after logging a failure.
        /// </summary>
        public async Task<IEnumerable<tRA_Move_Base_Sync>> GetInvoicesByCashRegistersAsync(IEnumerable<int> journalIds)
        {
            // An empty id list returns at once without a database round trip. A null list throws
            // here, before the try block, so that error is neither logged nor turned into null.
            if (!journalIds.Any())
            {
                return new List<tRA_Move_Base_Sync>();
            }

            try
            {
                using (var conn = new SqlConnection(_connectionString))
                {
                    var q = _SELECT_INVOICES_BY_CASH_REGISTERS_QUERY;
                    var p = new { journalIds };

                    conn.Open();
                    var invoices = await conn.QueryAsync<tRA_Move_Base_Sync>(q, p);
                    conn.Close();

                    return invoices;
                }
            }
            catch (SqlException ex)
            {
                // Logs the exception message with the local time and the master site id, then
                // returns null, so the caller never sees the exception.
                var masterRepository = new RcMasterRepository();
                await masterRepository.InsertSyncErrorLog(_masterSiteId, ex.Message, "Error RC: While loading RC invoices by cash registers.", DateTime.Now);

                return null;
            }
            catch (Exception ex)
            {
                var masterRepository = new RcMasterRepository();
                await masterRepository.InsertSyncErrorLog(_masterSiteId, ex.Message, "Error RC: General error while loading RC invoices by cash registers.", DateTime.Now);

                return null;
            }
        }

        /// <summary>
        /// Loads one page of changed invoices for _siteId and attaches to each invoice the invoice
        /// that cancelled it. Returns null after logging on any failure.
        /// </summary>
        public async Task<IEnumerable<tRA_Move_Sync>> GetInvoicesToTransferAsync(DateTime lastTransferTime, DateTime currentTime, int? skip, int? take, DateTime invoiceStartTime)
        {
            try
            {
                using (var conn = new SqlConnection(_connectionString))
                {
                    var q = new StringBuilder(_INVOICES_SELECT_PREFIX);
                    q.Append(_INVOICES_SELECT_FOR_TRANSFER_WHERE_SUFIX);
                    // Paging is applied only when skip is given; the helper is told whether take
                    // was given too. With no skip, every matching row is returned.
                    if (skip != null)
                    {
                        q.Append(QueryHelper.GenerateSkipTakeClauseSimple(take != null));
                    }
                    var query = q.ToString();

                    var p = new { lastTransferTime, currentTime, siteId = _siteId, skip, take, startingTime = invoiceStartTime };

                    conn.Open();
                    // Materialised as a List so that cancelling invoices can be removed from it
                    // below.
                    var invoices = (await conn.QueryAsync<tRA_Move_Sync>(query, p)).ToList();

                    // canceled invoice fetch
                    var cancelInvoiceIds = invoices.Where(dbi => dbi.canceled_by_invoice_id != null && dbi.canceled_by_invoice_id > 0).Select(dbi => dbi.canceled_by_invoice_id).ToList();

                    // Collects the ids of cancelling invoices that were attached to the invoice
                    // they cancel, so each one appears only nested and not also as a top-level
                    // row.
                    var invoiceIdsToRemove = new List<int>();
                    if (cancelInvoiceIds.Any())
                    {
                        // Runs on the same open connection without site or time filters, so a
                        // cancelling invoice outside the current window or page is still found. If
                        // the join returns one invoice_id twice, ToDictionary throws, and the
                        // general catch logs the error and returns null.
                        var q2 = _INVOICES_SELECT_PREFIX + _GET_INVOICES_BY_IDS_QUERY_SUFIX;
                        var p2 = new { invoiceIds = cancelInvoiceIds };

                        var dictCancelledInvoices = (await conn.QueryAsync<tRA_Move_Sync>(q2, p2)).ToDictionary(dm => dm.invoice_id, dm => dm);

                        foreach (var invoice in invoices)
                        {
                            // Example: invoice 10 has canceled_by_invoice_id 15. If 15 passes the
                            // type filters, it is set as 10's CancelledByInvoice and queued for
                            // removal. If 15 is not returned, 10 keeps no CancelledByInvoice and
                            // nothing is removed.
                            if (invoice.canceled_by_invoice_id != null && dictCancelledInvoices.ContainsKey(invoice.canceled_by_invoice_id.Value))
                            {
                                // update invoice to add the canceled invoice
                                invoice.CancelledByInvoice = dictCancelledInvoices[invoice.canceled_by_invoice_id.Value];

                                // remove the invoice from list
                                invoiceIdsToRemove.Add(invoice.canceled_by_invoice_id.Value);
                            }
                        }

                        // Removal happens after the loop, because changing the list while
                        // enumerating it in the foreach would throw.
                        foreach (var invoiceId in invoiceIdsToRemove)
                        {
                            invoices.RemoveAll(i => i.invoice_id == invoiceId);
                        }
                    }
                    conn.Close();

                    return invoices;
                }
            }
            catch (SqlException ex)
            {
                var masterRepository = new RcMasterRepository();
                await masterRepository.InsertSyncErrorLog(_masterSiteId, ex.Message, "Error RC: While loading RC invoices to insert to PANTHEON.", DateTime.Now);

                return null;
            }
            catch (Exception ex)
            {
                var masterRepository = new RcMasterRepository();
                await masterRepository.InsertSyncErrorLog(_masterSiteId, ex.Message, "Error RC: General error while loading RC invoices to insert to PANTHEON.", DateTime.Now);

                return null;
            }
        }

        /// <summary>
        /// Returns every item row of the given invoices, each with its product code, its unit
        /// mapping and its summed tax factor. Returns null after logging on failure.
        /// </summary>
        public async Task<IEnumerable<tRA_MoveItem_Sync>> GetInvoiceItemsToInsertAsync(IEnumerable<int> invoiceIds)
        {
            try 
            { 
                using (var conn = new SqlConnection(_connectionString))
                {
                    var q = _SELECT_INVOICE_ITEMS_QUERY + _GET_INVOICE_ITEMS_TRANSFER_WHERE_CLAUSE;
                    var p = new { invoiceIds, siteId = _siteId };

                    conn.Open();
                    var invoiceItems = await conn.QueryAsync<tRA_MoveItem_Sync>(q, p);
                    conn.Close();

                    return invoiceItems;
                }
            }
            catch (SqlException ex)
            {
                var masterRepository = new RcMasterRepository();
                await masterRepository.InsertSyncErrorLog(_masterSiteId, ex.Message, "Error RC: While loading invoice items to insert to PANTHEON.", DateTime.Now);

                return null;
            }
            catch (Exception ex)
            {
                var masterRepository = new RcMasterRepository();
                await masterRepository.InsertSyncErrorLog(_masterSiteId, ex.Message, "Error RC: General error while loading RC invoices to insert to PANTHEON.", DateTime.Now);

                return null;
            }
        }

        /// <summary>
        /// Returns the payment rows of the given invoices, each with its mapped payment type code.
        /// Returns null after logging on failure.
        /// </summary>
        public async Task<IEnumerable<tRA_MoveCash_Sync>> GetInvoicePaymentsToInsertAsync(IEnumerable<int> invoiceIds)
        {
            try
            { 
                using (var conn = new SqlConnection(_connectionString))
                {
                    var q = _SELECT_INVOICE_PAYMENTS_QUERY + _GET_INVOICE_PAYMENTS_TRANSFER_WHERE_CLAUSE;
                    var p = new { invoiceIds, siteId = _siteId };

                    conn.Open();
                    var invoicePayments = await conn.QueryAsync<tRA_MoveCash_Sync>(q, p);
                    conn.Close();

                    return invoicePayments;
                }
            }
            catch (SqlException ex)
            {
                var masterRepository = new RcMasterRepository();
                // The message distinguishes SQL errors from the general catch below, so the log
                // shows which kind of failure stopped the payment load.
                await masterRepository.InsertSyncErrorLog(_masterSiteId, ex.Message, "Error RC: While loading invoice payments to insert to PANTHEON.", DateTime.Now);

                return null;
            }
            catch (Exception ex)
            {
                var masterRepository = new RcMasterRepository();
                await masterRepository.InsertSyncErrorLog(_masterSiteId, ex.Message, "Error RC: General error while loading RC invoice payments to insert to PANTHEON.", DateTime.Now);

                return null;
            }
        }
    }
}
