/*
 * Reads, inserts and updates payment method rows, building each SQL command from the constant
 * fragments in the SQL region. Reads join the shared SELECT, which returns the trimmed
 * pantheon_code under the name code, to one WHERE fragment, and Dapper maps the result to
 * tRA_SetPayMet. Inserts write each row together with a tRA_SyncDataMapping row that links its new
 * local id to its Pantheon id, one transaction per row. Updates run one parameterised statement
 * per row. Every method turns a failure into a sync error log entry and a sentinel result: null
 * for reads, -1 for SqlException and -2 for other exceptions on writes.
 */
using Dapper;
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.Repositories.RcRepositories.Master;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PantheonApi.Common;
using System.Transactions;
using PantheonApi.Data.Repositories.Queries;

namespace PantheonApi.Data.Repositories.RcRepositories
{
    public class RcPaymentMethodRepository
    {
        #region SQL

        /// <summary>
        /// INSERT PAYMENT METHOD QUERY
        /// </summary>
        private const string _INSERT_PAYMENT_METHOD_QUERY = @"
            INSERT INTO [dbo].[tRA_SetPayMet]([payment_type_uid],[site_id],[payment_method],[name],[discount_factor],[picture_id],[version_uts],[code],[pantheon_code],[system_version_uts])
            VALUES ";

        /// <summary>
        /// GET PAYMENT METHODS QUERY
        /// </summary>
        private readonly string _SELECT_PAYMENT_METHODS_QUERY = @"
            SELECT [payment_type_id],[payment_type_uid],[site_id],[payment_method],[name],[discount_factor],[picture_id],[version_uts],LTRIM(RTRIM([pantheon_code])) AS [code],[system_version_uts]
            FROM [dbo].[tRA_SetPayMet] ";

        /// <summary>
        /// The change window is half-open: with from = 10 and to = 20, rows with system_version_uts
        /// 11 through 20 match and 10 does not. A null bound drops that side of the filter, so with
        /// both null every row matches. The fragment has no ORDER BY, so callers can add more AND
        /// conditions after it.
        /// </summary>
        private const string _PAYMENT_METHODS_SELECT_CHANGED_WHERE_SUFIX = @"
            WHERE (@from IS NULL OR [system_version_uts] > @from) 
            AND (@to IS NULL OR [system_version_uts] <= @to) ";
        /// <summary>
        /// Ordering by payment_type_id gives a fixed row order, which keeps pages from the
        /// skip/take clause consistent between calls.
        /// </summary>
        private const string _PAYMENT_METHODS_ORDER_BY_SUFIX = @"
            ORDER BY [payment_type_id] ASC ";

        /// <summary>
        /// GET PAYMENT METHODS BY CODES QUERY
        /// </summary>
        private const string _SELECT_PAYMENT_METHODS_BY_CODES_QUERY = @"
            WHERE LTRIM(RTRIM([pantheon_code])) IN @codes ";

        /// <summary>
        /// GET PAYMENT METHODS BY IDS QUERY
        /// </summary>
        private const string _SELECT_PAYMENT_METHODS_BY_IDS_QUERY = @"
            WHERE [payment_type_id] IN @ids ";

        /// <summary>
        /// GET PAYMENT METHODS BY CODES AND CHANGED QUERY
        /// </summary>
        private const string _SELECT_PAYMENT_METHODS_BY_CODES_AND_CHANGED_QUERY = @"
            WHERE LOWER(LTRIM(RTRIM([pantheon_code]))) IN @codes  
            OR ([system_version_uts] > @from AND [system_version_uts] <= @to) ";

        #endregion

        /// <summary>
        /// Connection string used to open a new SqlConnection in every method; no connection is
        /// kept between calls.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// RcPaymentMethodRepository - Constructor
        /// </summary>
        /// <param name="connectionString"></param>
        public RcPaymentMethodRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// GetPaymentMethodsByCodesAsync
        /// </summary>
        /// <param name="codes"></param>
        /// <returns></returns>
        public async Task<IEnumerable<tRA_SetPayMet>> GetPaymentMethodsByCodesAsync(IEnumerable<string> codes)
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(_connectionString))
                {
                    // The column is trimmed before comparison, so a stored value with padding
                    // still matches a code given without it; Dapper expands @codes into one
                    // parameter per code, and an empty sequence matches nothing.
                    string query = _SELECT_PAYMENT_METHODS_QUERY + _SELECT_PAYMENT_METHODS_BY_CODES_QUERY;

                    sqlConnection.Open();

                    var paymentMethodsResult = await sqlConnection
                    .QueryAsync<tRA_SetPayMet>(
                        query,
                        new { codes });

                    sqlConnection.Close();

                    return paymentMethodsResult;
                }
            }
            catch (SqlException ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "Error loading payment methods by code.", DateTime.Now);

                return null;
            }
            catch (Exception ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "General error while loading payment methods by code.", DateTime.Now);

                return null;
            }
        }

        /// <summary>
        /// GetPaymentMethodsByIdsAsync
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<IEnumerable<tRA_SetPayMet>> GetPaymentMethodsByIdsAsync(IEnumerable<int> ids)
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(_connectionString))
                {
                    // Filters on payment_type_id, the same key that UpdatePaymentMethods uses in
                    // its WHERE clause.
                    string query = _SELECT_PAYMENT_METHODS_QUERY + _SELECT_PAYMENT_METHODS_BY_IDS_QUERY;

                    sqlConnection.Open();

                    var paymentMethodsResult = await sqlConnection
                    .QueryAsync<tRA_SetPayMet>(
                        query,
                        new { ids });

                    sqlConnection.Close();

                    return paymentMethodsResult;
                }
            }
            catch (SqlException ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "Error loading payment methods by ids.", DateTime.Now);

                return null;
            }
            catch (Exception ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "General error while loading payment methods by ids.", DateTime.Now);

                return null;
            }
        }

        /// <summary>
        /// GetPaymentMethodsAsync
        /// </summary>        
        /// <returns></returns>
        public async Task<IEnumerable<tRA_SetPayMet>> GetPaymentMethodsAsync(int localSiteId, DateTime? from, DateTime? to, int? skip, int? take)
        {
            using (SqlConnection sqlConnection = new SqlConnection(_connectionString))
            {
                try
                {
                    // The site filter goes between the change-window WHERE and the ORDER BY
                    // because the WHERE fragment has already opened the clause. Fragment order
                    // matters: the ORDER BY must come last, before any paging clause.
                    string query = _SELECT_PAYMENT_METHODS_QUERY + _PAYMENT_METHODS_SELECT_CHANGED_WHERE_SUFIX + " AND [site_id] = @localSiteId " + _PAYMENT_METHODS_ORDER_BY_SUFIX;

                    // Paging is added only when skip is given; take on its own adds nothing.
                    // Whether take is present is passed to
                    // QueryHelper.GenerateSkipTakeClauseSimple, and skip and take are sent as
                    // parameters whether null or not.
                    if (skip.HasValue)
                    {
                        query += QueryHelper.GenerateSkipTakeClauseSimple(take.HasValue);
                    }

                    sqlConnection.Open();

                    // localSiteId is applied on every call; from and to may be null to leave the
                    // window open on that side.
                    var paymentMethodsResult = await sqlConnection
                    .QueryAsync<tRA_SetPayMet>(
                        query,
                        new
                        {
                            from,
                            to,
                            skip,
                            take,
                            localSiteId
                        });

                    return paymentMethodsResult;
                }
                catch (SqlException ex)
                {
                    var rcRepo = new RcMasterRepository();

                    await rcRepo.InsertSyncErrorLog(null, ex.Message, "Error loading tRA_SetSubj.", DateTime.Now);

                    return null;
                }
                catch (Exception ex)
                {
                    var rcRepo = new RcMasterRepository();

                    await rcRepo.InsertSyncErrorLog(null, ex.Message, "General error while loading tRA_SetSubj.", DateTime.Now);

                    return null;
                }
                finally
                {
                    // Finally runs after any catch block has written its log entry, so the
                    // connection is closed on both success and failure; the using block then
                    // disposes it.
                    sqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// GetPaymentMethodsByCodesAndChangedAsync
        /// </summary>
        /// <param name="codes"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public async Task<IEnumerable<tRA_SetPayMet>> GetPaymentMethodsByCodesAndChangedAsync(IEnumerable<string> codes, DateTime from, DateTime to)
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(_connectionString))
                {
                    // Returns the union of two sets: rows whose lowercased, trimmed pantheon_code
                    // is in codes, and rows changed in the half-open window (from, to]. A row that
                    // meets both appears once. The codes are compared with the lowercased column,
                    // so they are matched in lowercase form. Here from and to are not nullable, so
                    // both bounds always apply.
                    string query = _SELECT_PAYMENT_METHODS_QUERY + _SELECT_PAYMENT_METHODS_BY_CODES_AND_CHANGED_QUERY;

                    sqlConnection.Open();

                    var paymentMethodsResult = await sqlConnection
                    .QueryAsync<tRA_SetPayMet>(
                        query,
                        new { codes, from, to });

                    // There is no explicit Close here; leaving the using block disposes the
                    // connection after the buffered rows are read.
                    return paymentMethodsResult;
                }
            }
            catch (SqlException ex)
            {
                var rcRepo = new RcMasterRepository();
                await rcRepo.InsertSyncErrorLog(null, ex.Message, "Error loading payment methods by code and changed taxes.", DateTime.Now);
                return null;
            }
            catch (Exception ex)
            {
                var rcRepo = new RcMasterRepository();
                await rcRepo.InsertSyncErrorLog(null, ex.Message, "General error while loading payment methods by code and changed taxes.", DateTime.Now);
                return null;
            }
        }

        /// <summary>
        /// InsertPaymentMethods
        /// </summary>
        /// <param name="paymentMethods"></param>
        /// <returns></returns>
        public async Task<int> InsertPaymentMethods(List<tRA_SetPayMet> paymentMethods)
        {
            try
            {
                // Counts rows whose transaction completed. It is returned only if every row
                // succeeds, because a failure jumps to a catch that returns -1 or -2, while rows
                // committed earlier stay in the table.
                int numberOfRowsAffected = 0;

                using (SqlConnection sqlConnection = new SqlConnection(_connectionString))
                {
                    foreach (tRA_SetPayMet paymentMethod in paymentMethods)
                    {
                        // The command is VALUES (...) followed by SELECT SCOPE_IDENTITY(), so one
                        // round trip inserts the row and returns the identity created in that same
                        // scope.
                        var query = new StringBuilder(_INSERT_PAYMENT_METHOD_QUERY).Append(" (");

                        // @code appears twice so that the code and pantheon_code columns get the
                        // same value; a null code is sent as an empty string.
                        query.Append("@payment_type_uid,@site_id,@payment_method,@name,@discount_factor,@picture_id,@version_uts,@code,@code,@system_version_uts")
                            .Append(");  SELECT SCOPE_IDENTITY();");

                        // String to insert sync data mapping into sync data mapping table
                        var insertDataMappingQuery = @"
                            INSERT INTO [dbo].[tRA_SyncDataMapping] ([table_name], [local_id], [pantheon_id])
                            VALUES (@table_name, @local_id, @pantheon_id);
                        ";

                        // start INSERT transaction
                        using (TransactionScope transaction = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                        {
                            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction
                            // follow the awaits, so the row insert and the mapping insert commit
                            // together or not at all. The connection is not opened beforehand;
                            // Dapper opens it for each call inside the scope.
                            int lastInsertedPaymentMethodId = await sqlConnection
                                .ExecuteScalarAsync<int>(query.ToString(), new
                                {
                                    paymentMethod.payment_type_uid,
                                    paymentMethod.site_id,
                                    paymentMethod.payment_method,
                                    paymentMethod.name,
                                    paymentMethod.discount_factor,
                                    paymentMethod.picture_id,
                                    paymentMethod.version_uts,
                                    code = paymentMethod.code ?? string.Empty,
                                    paymentMethod.system_version_uts
                                });

                            // The mapping row records which local id was created for which
                            // PantheonId, under the table name tRA_SetPayMet.
                            var mapping = new tRA_SyncDataMapping
                            {
                                local_id = lastInsertedPaymentMethodId,
                                pantheon_id = paymentMethod.PantheonId,
                                table_name = "tRA_SetPayMet"
                            };

                            await sqlConnection
                                .ExecuteAsync(insertDataMappingQuery, mapping);

                            // Complete marks the scope for commit; without it, disposing the scope
                            // at the end of the using block rolls back both inserts. The counter
                            // goes up only after Complete.
                            transaction.Complete();
                            numberOfRowsAffected++;
                        }// end INSERT transaction
                    }
                }
                return numberOfRowsAffected;
            }
            catch (SqlException ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "Error inserting payment methods.", DateTime.Now);

                return -1;
            }
            catch (Exception ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "General error while inserting payment methods.", DateTime.Now);

                return -2;
            }
        }

        /// <summary>
        /// UpdatePaymentMethods
        /// </summary>
        /// <param name="rcPaymentMethodsToUpdate"></param>
        /// <returns></returns>
        public async Task<int> UpdatePaymentMethods(List<tRA_SetPayMet> rcPaymentMethodsToUpdate)
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(_connectionString))
                {
                    StringBuilder query = new StringBuilder();

                    // One parameterised UPDATE keyed on payment_type_id; as with inserts, @code
                    // sets both pantheon_code and code so the two columns stay equal.
                    query.Append("UPDATE [dbo].[tRA_SetPayMet] SET ")
                        .Append("[name] = @name")
                        .Append(",[payment_method] = @payment_method")
                        .Append(",[version_uts] = @version_uts")
                        .Append(",[pantheon_code] = @code")
                        .Append(",[code] = @code")
                        .Append(",[system_version_uts] = @system_version_uts")
                        .Append(" WHERE [payment_type_id] = @payment_type_id; ");

                    // Projects only the columns the UPDATE uses; a null payment_method is sent as
                    // an empty string, while a null code is sent as NULL.
                    var parameters = rcPaymentMethodsToUpdate.Select(pm => new
                    {
                        pm.name,
                        payment_method = pm.payment_method ?? string.Empty,
                        pm.version_uts,
                        pm.code,
                        pm.system_version_uts,
                        pm.payment_type_id
                    }).ToList();

                    sqlConnection.Open();

                    // Given a list of parameter objects, Dapper runs the command once per element
                    // and returns the sum of affected rows; for example, three elements that each
                    // match one id return 3. An empty list returns 0. No transaction wraps the
                    // statements, so rows updated before a failure keep their changes.
                    return await sqlConnection.ExecuteAsync(query.ToString(), parameters);
                }
            }

            catch (SqlException ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "Error updating payment methods.", DateTime.Now);

                return -1;
            }
            catch (Exception ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "General error while updating payment methods.", DateTime.Now);

                return -2;
            }
        }
    }
}
