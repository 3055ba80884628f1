/*
 * Loads closed cash-register journals for one site that changed within a sync time window,
 * together with their invoices and their per-payment-type totals, so they can be transferred to
 * PANTHEON. GetCashRegistersToTransferAsync assembles its SQL from the constant fragments in a
 * fixed order, runs it with Dapper, then makes one call to RcInvoiceRepository and attaches the
 * returned invoices to their registers by journal_id. GetCashRegisterItemsToInsertAsync takes
 * journal ids, such as those of the loaded registers, and returns summed payments. Both methods
 * log any exception to the master sync error log and return null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.Repositories.Queries;
using PantheonApi.Data.Repositories.RcRepositories.Master;

namespace PantheonApi.Data.Repositories.RcRepositories
{
    public class RcCashRegisterRepository
    {
        private readonly string _connectionString;
        private readonly int _siteId;
        private readonly int _masterSiteId;

        /// <summary>
        /// The LEFT JOIN to tRA_Move keeps only moves with invoice_type 'I' in its join condition.
        /// Registers with no such move still appear, with null move columns, and the WHERE clause
        /// handles that case.
        /// </summary>
        private readonly string _SELECT_CASH_REGISTERS_QUERY = @"
            SELECT cr.journal_id
	            ,dt.acDocType
	            ,cr.end_uts
	            ,cr.total_revenue
	            ,cr.anJournalNum
            FROM tRA_CashReg cr
            LEFT JOIN tRA_Move m ON cr.journal_id = m.journal_id
	            AND m.invoice_type = 'I'
            LEFT JOIN tRA_SetDocType dt ON cr.anDocTypeId = dt.anDocTypeId ";

        private readonly string _ORDER_BY_CASH_REGISTERS_QUERY = @"
            ORDER BY cr.journal_id ASC ";

        /// <summary>
        /// The version_uts window is open at lastTransferTime and closed at currentTime, so
        /// successive runs that pass the previous currentTime as the next lastTransferTime never
        /// pick up a row twice. A register without an invoice qualifies by its own start_uts. A
        /// register with invoices qualifies if any invoice is at or after invoiceStartTime.
        /// </summary>
        private readonly string _GET_CASH_REGISTERS_WHERE_CLAUSE = @"
            WHERE cr.site_id = @siteId 
	            AND DATEPART(yyyy, cr.end_uts) >= 2016
                AND cr.version_uts > @lastTransferTime
                AND cr.version_uts <= @currentTime 
	            AND cr.end_uts IS NOT NULL
	            AND (
		            (
			            m.invoice_uts IS NULL
			            AND cr.start_uts >= @invoiceStartTime 
			            )
		            OR m.invoice_uts >= @invoiceStartTime 
		            ) ";

        /// <summary>
        /// The join yields one row per invoice. Grouping on every selected column collapses these
        /// back to one row per register.
        /// </summary>
        private readonly string _GET_CASH_REGISTERS_GROUP_BY_CLAUSE = @"
         GROUP BY   cr.journal_id
	                ,dt.acDocType
	                ,cr.end_uts
	                ,cr.total_revenue
	                ,cr.anJournalNum ";

        /// <summary>
        /// Net amount per payment type is amount minus return_amount, with a missing return counted
        /// as 0. For example, rows (100, 20) and (50, NULL) give 130. The WHERE tests on cr columns
        /// drop any rows that have no matching register.
        /// </summary>
        private readonly string _SELECT_CASH_REGISTER_ITEMS_QUERY = @"
            SELECT m.site_id, m.journal_id, cr.end_uts, mc.payment_type_id, pm.pantheon_code AS payment_type_code, SUM(mc.amount - ISNULL(mc.return_amount, 0)) AS total_amount, cr.anJournalNum
            FROM tRA_MoveCash mc
            LEFT JOIN tRA_Move m ON mc.invoice_id = m.invoice_id
            LEFT JOIN tRA_CashReg cr ON m.journal_id = cr.journal_id
            LEFT JOIN tRA_SetPayMet pm ON mc.payment_type_id = pm.payment_type_id
            WHERE cr.journal_id IN @journalIds
            AND DATEPART(yyyy, m.version_uts) >= 2016 
            AND cr.site_id = @siteId
            GROUP BY m.site_id, m.journal_id, cr.end_uts, mc.payment_type_id, pm.pantheon_code, cr.anJournalNum ";

        /// <summary>
        /// siteId restricts every query to one site's rows, while masterSiteId is written to error
        /// log entries and handed on to RcInvoiceRepository.
        /// </summary>
        public RcCashRegisterRepository(string connectionString, int siteId, int masterSiteId)
        {
            _connectionString = connectionString;
            _siteId = siteId;
            _masterSiteId = masterSiteId;
        }

        public async Task<IEnumerable<tRA_CashReg_Sync>> GetCashRegistersToTransferAsync(DateTime lastTransferTime, DateTime currentTime,
            int? skip, int? take, DateTime invoiceStartTime)
        {
            try
            {
                IEnumerable<tRA_CashReg_Sync> cashRegisters = new List<tRA_CashReg_Sync>();

                using (var conn = new SqlConnection(_connectionString))
                {
                    // The fragments must stay in this order, because the paging clause can only
                    // follow ORDER BY.
                    var selectWithWhereClause = new StringBuilder(_SELECT_CASH_REGISTERS_QUERY)
                                                .Append(_GET_CASH_REGISTERS_WHERE_CLAUSE)
                                                .Append(_GET_CASH_REGISTERS_GROUP_BY_CLAUSE)
                                                .Append(_ORDER_BY_CASH_REGISTERS_QUERY);

                    // Paging is applied only when skip is given. The helper is told whether take
                    // is also present, and ordering by journal_id keeps the pages stable.
                    if (skip != null)
                    {
                        selectWithWhereClause.Append(QueryHelper.GenerateSkipTakeClauseSimple(null != take));
                    }

                    var query = selectWithWhereClause.ToString();

                    // Dapper binds these properties by name to the @ parameters. skip and take are
                    // sent even when the query does not use them.
                    var param = new
                    {
                        @lastTransferTime = lastTransferTime,
                        @currentTime = currentTime,
                        @siteId = _siteId,
                        @skip = skip,
                        @take = take,
                        @invoiceStartTime = invoiceStartTime
                    };

                    conn.Open();
                    cashRegisters = await conn.QueryAsync<tRA_CashReg_Sync>(query, param);
                    conn.Close();
                }

                var journalIds = cashRegisters.Select(cr => cr.journal_id).AsEnumerable();

                var invoiceRepository = new RcInvoiceRepository(_connectionString, _siteId, _masterSiteId);
                // All invoices are fetched in one call for the whole batch of journal ids rather
                // than one call per register.
                var invoices = await invoiceRepository.GetInvoicesByCashRegistersAsync(journalIds);

                var invoicesByCashRegisters = new Dictionary<int, List<tRA_Move_Base_Sync>>();

                foreach (var invoice in invoices)
                {
                    // A null journal_id on an invoice would throw here and end in the general
                    // catch, which returns null.
                    if (!invoicesByCashRegisters.ContainsKey(invoice.journal_id.Value))
                    {
                        invoicesByCashRegisters.Add(invoice.journal_id.Value, new List<tRA_Move_Base_Sync>());
                    }
                    invoicesByCashRegisters[invoice.journal_id.Value].Add(invoice);
                }

                // Every register receives an Invoices list, which is empty when it has no matching
                // invoice, so callers need not check for null.
                foreach (var cashRegister in cashRegisters)
                {
                    if (invoicesByCashRegisters.ContainsKey(cashRegister.journal_id))
                    {
                        cashRegister.Invoices = invoicesByCashRegisters[cashRegister.journal_id];
                    }
                    else
                    {
                        cashRegister.Invoices = new List<tRA_Move_Base_Sync>();
                    }
                }

                return cashRegisters;
            }
            catch (SqlException sqle)
            {
                // SQL failures are logged against the master site with the provider message and a
                // fixed description. Returning null means callers must treat null as "load
                // failed", as opposed to an empty result.
                var masterRepository = new RcMasterRepository();

                await masterRepository.InsertSyncErrorLog(_masterSiteId, sqle.Message,
                    "Error RC: While loading RC cash registers to insert to PANTHEON.",
                    DateTime.Now);

                return null;
            }
            catch (Exception ex)
            {
                var masterRepository = new RcMasterRepository();

                await masterRepository.InsertSyncErrorLog(_masterSiteId, ex.Message,
                    "Error RC: General error while loading RC cash registers to insert to PANTHEON.",
                    DateTime.Now);

                return null;
            }
        }

        public async Task<IEnumerable<tRA_CashRegItem_Sync>> GetCashRegisterItemsToInsertAsync(IEnumerable<int> journalIds)
        {
            try
            {
                using (var conn = new SqlConnection(_connectionString))
                {
                    var query = _SELECT_CASH_REGISTER_ITEMS_QUERY;

                    var param = new
                    {
                        journalIds = journalIds,
                        siteId = _siteId
                    };

                    conn.Open();
                    var cashRegisterItems = await conn.QueryAsync<tRA_CashRegItem_Sync>(query, param);
                    conn.Close();

                    return cashRegisterItems;
                }
            }
            catch (SqlException sqle)
            {
                // Errors are handled the same way as in the register loader and use the same log
                // text, so log entries do not distinguish the two methods.
                var masterRepository = new RcMasterRepository();

                await masterRepository.InsertSyncErrorLog(_masterSiteId, sqle.Message,
                    "Error RC: While loading RC cash registers to insert to PANTHEON.",
                    DateTime.Now);

                return null;
            }
            catch (Exception ex)
            {
                var masterRepository = new RcMasterRepository();

                await masterRepository.InsertSyncErrorLog(_masterSiteId, ex.Message,
                    "Error RC: General error while loading RC cash registers to insert to PANTHEON.",
                    DateTime.Now);

                return null;
            }
        }
    }
}
