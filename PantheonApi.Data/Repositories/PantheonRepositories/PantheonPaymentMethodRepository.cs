/*
 * Reads and writes payment-method rows in tHE_SetPayMet with Dapper, building each statement by
 * joining the constant fragments below: a base SELECT, an optional AND filter and, for listing, an
 * ORDER BY. Every method opens its own connection from the stored connection string and returns
 * null on SqlException, so null means a database failure while an empty sequence means no rows.
 * The read methods let a caller see which codes already exist and fetch rows by code, id or change
 * time, and ProcessPaymentMethodsAsync then writes inserts and updates in one transaction.
 */
using Dapper;
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Data.DbModels.Pantheon;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    public class PantheonPaymentMethodRepository
    {
        private readonly string _connectionString;

        /// <summary>
        /// Trims the stored code and drops rows whose trimmed code is blank, so callers never see
        /// padded or empty codes.
        /// </summary>
        private const string _GET_PAYMENT_METHOD_CODE_SELECT_QUERY = @"
            SELECT LTRIM(RTRIM([acPayMethod])) AS [acPayMethod]
            FROM [dbo].[tHE_SetPayMet] 
            WHERE LTRIM(RTRIM([acPayMethod])) <> '' ";

        /// <summary>
        /// Same trimmed, non-blank filter, with the columns tHE_SetPayMet_Db needs; the suffixes
        /// below begin with AND so they can follow this WHERE directly.
        /// </summary>
        private const string _SELECT_PAYMENT_METHODS_QUERY = @"
            SELECT LTRIM(RTRIM([acPayMethod])) AS [acPayMethod], [acName], [adTimeChg], [acFiscalGroup], [anQId]
            FROM [dbo].[tHE_SetPayMet] 
            WHERE LTRIM(RTRIM([acPayMethod])) <> '' ";

        private const string _SELECT_PAYMENT_METHODS_BY_CODES_QUERY_SUFIX = @"
            AND LTRIM(RTRIM([acPayMethod])) IN @codes";

        private const string _SELECT_PAYMENT_METHODS_BY_IDS_QUERY_SUFIX = @"
            AND [anQId] IN @ids ";

        private const string _SELECT_PAYMENT_METHODS_ORDER_BY_CLAUSE = @"
            ORDER BY [acPayMethod] ASC, [adTimeChg] ASC ";

        private const string _INSERT_PAYMENT_METHODS_QUERY_PREFIX = @"
            INSERT INTO [dbo].[tHE_SetPayMet]([acName], [acFiscalGroup], [acPayMethod], [adTimeChg], [anUserChg], [adTimeIns], [anUserIns], [anCommissionFix], [anCommission], [anSlipMaxAmount], [anSlipRow], [anSlipCol])
            VALUES ";

        /// <summary>
        /// The placeholders are filled by string.Format with parameter names, not values: {0}
        /// anQId, {1} acName, {2} acFiscalGroup, {3} adTimeChg and {4} a literal user id.
        /// </summary>
        private const string _UPDATE_PAYMENT_METHOD_QUERY = @"
            UPDATE [dbo].[tHE_SetPayMet]
            SET [acName] = {1}, [acFiscalGroup] = {2}, [adTimeChg] = {3}, [anUserChg] = {4}
            WHERE [anQId] = {0}; ";

        public PantheonPaymentMethodRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Maps each requested code to whether a row with that trimmed code exists, using ordinal
        /// equality in C#: with stored rows CASH and input [CASH, CARD] the result is {CASH: true,
        /// CARD: false}. A duplicate input code makes ToDictionary throw ArgumentException, which
        /// the SqlException handler does not catch.
        /// </summary>
        public async Task<Dictionary<string, bool>> GetPaymentMethodsMapByCodesAsync(List<string> codes)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    string query = _GET_PAYMENT_METHOD_CODE_SELECT_QUERY + _SELECT_PAYMENT_METHODS_BY_CODES_QUERY_SUFIX;

                    var parameters = new
                    {
                        codes = codes
                    };

                    IEnumerable<tHE_SetPayMet_Code_Db> existingPaymentMethods = await connection.QueryAsync<tHE_SetPayMet_Code_Db>(query, parameters);

                    if (existingPaymentMethods == null)
                        return null;

                    return codes.ToDictionary(code => code, code => existingPaymentMethods.Any(pm => pm.acPayMethod == code));
                }
            }
            catch (SqlException e)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists rows within an optional inclusive window on adTimeChg, ordered by code and then
        /// change time; each bound adds its filter only when it has a value, so two nulls return
        /// every non-blank row.
        /// </summary>
        public async Task<IEnumerable<tHE_SetPayMet_Db>> GetPaymentMethodsAsync(DateTime? from, DateTime? to, int? skip, int? take, bool includeDeleted)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    StringBuilder query = new StringBuilder(_SELECT_PAYMENT_METHODS_QUERY);
                    if (from.HasValue)
                        query.Append(" AND [adTimeChg] >= @From ");
                    if (to.HasValue)
                        query.Append(" AND [adTimeChg] <= @To ");
                    query.Append(_SELECT_PAYMENT_METHODS_ORDER_BY_CLAUSE);

                    // Paging is added only when skip has a value, after the ORDER BY; a take with
                    // a null skip adds no clause and has no effect. The helper is told whether a
                    // take bound exists.
                    if (skip.HasValue)
                    {
                        query.Append(Queries.QueryHelper.GenerateSkipTakeClauseSimple(take.HasValue));
                    }

                    string sqlQuery = query.ToString();

                    var parameters = new
                    {
                        Skip = skip,
                        Take = take,
                        From = from,
                        To = to
                    };

                    connection.Open();

                    return await connection.QueryAsync<tHE_SetPayMet_Db>(sqlQuery, parameters);
                }
            }
            catch (SqlException e)
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches full rows whose anQId is in ids, still excluding blank codes; an id with no
        /// matching row is simply absent from the result.
        /// </summary>
        public async Task<IEnumerable<tHE_SetPayMet_Db>> GetPaymentMethodsByIdsAsync(IEnumerable<int> ids)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    string query = _SELECT_PAYMENT_METHODS_QUERY + _SELECT_PAYMENT_METHODS_BY_IDS_QUERY_SUFIX;

                    var parameters = new
                    {
                        ids = ids
                    };

                    connection.Open();

                    IEnumerable<tHE_SetPayMet_Db> paymentMethods = await connection.QueryAsync<tHE_SetPayMet_Db>(query, parameters);

                    return paymentMethods;
                }
            }
            catch (SqlException e)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns code/id pairs aliased to RowIdCodeData's Code and Id, matching acPayMethod as
        /// stored, without trimming. An empty input returns an empty list with no connection
        /// opened.
        /// </summary>
        public async Task<IEnumerable<RowIdCodeData>> GetPaymentMethodsIdCodeMapByCodesAsync(IEnumerable<string> codes)
        {
            if (!codes.Any())
                return new List<RowIdCodeData>();

            const string selectQuery =
                @"
                SELECT 
                    [acPayMethod] AS [Code], 
                    [anQId] AS [Id]
                FROM 
                    [dbo].[tHE_SetPayMet]
                WHERE 
                    [acPayMethod] IN @codes";

            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    connection.Open();

                    var parameters = new
                    {
                        codes = codes
                    };

                    return await connection.QueryAsync<RowIdCodeData>(selectQuery, parameters);
                }
            }
            catch (SqlException e)
            {
                return null;
            }
        }

        public async Task<IEnumerable<tHE_SetPayMet_Db>> GetPaymentMethodsByCodesAsync(IEnumerable<string> codes)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    StringBuilder query = new StringBuilder(_SELECT_PAYMENT_METHODS_QUERY);
                    query.Append(_SELECT_PAYMENT_METHODS_BY_CODES_QUERY_SUFIX);

                    string sqlQuery = query.ToString();

                    var parameters = new
                    {
                        codes = codes
                    };

                    connection.Open();

                    return await connection.QueryAsync<tHE_SetPayMet_Db>(sqlQuery, parameters);
                }
            }
            catch (SqlException e)
            {
                return null;
            }
        }

        /// <summary>
        /// Inserts new rows and updates existing ones in one transaction, returning one
        /// RowIdCodeData per inserted row with its generated id; updated rows add nothing to the
        /// result. A null list throws from Any, which the SqlException handler does not catch.
        /// </summary>
        public async Task<IEnumerable<RowIdCodeData>> ProcessPaymentMethodsAsync(
            List<tHE_SetPayMet_Db> pantheonPaymentMethodsToInsert,
            List<tHE_SetPayMet_Db> pantheonPaymentMethodsToUpdate)
        {
            try
            {
                var rowIdCodes = new List<RowIdCodeData>();

                int numberOfRowsAffected = 0;

                // With both lists empty, returns an empty list without opening a connection.
                if (!pantheonPaymentMethodsToInsert.Any() && !pantheonPaymentMethodsToUpdate.Any())
                {
                    return rowIdCodes;
                }

                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    connection.Open();
                    // Every insert and the update batch run on this transaction and nothing is
                    // committed before Commit, so a SqlException midway returns null and none of
                    // this call's changes remain once the connection is disposed.
                    var transaction = connection.BeginTransaction();

                    /// INSERT PAYMENT METHODS IN PANTHEON
                    if (pantheonPaymentMethodsToInsert.Any())
                    {
                        // Each row gets its own INSERT whose VALUES follow the prefix's column
                        // order: adTimeChg is bound to both adTimeChg and adTimeIns, both user
                        // columns get 0, and the five commission and slip columns get 0. SELECT
                        // SCOPE_IDENTITY() in the same batch returns the identity value generated
                        // by that insert, read as an int.
                        foreach (var paymentMethod in pantheonPaymentMethodsToInsert)
                        {
                            /// QUERY CONSTRUCTION
                            var queryBuilder = new StringBuilder(_INSERT_PAYMENT_METHODS_QUERY_PREFIX).Append("(").Append(string.Join(",",
                                "@acName",
                                "@acFiscalGroup",
                                "@acPayMethod",
                                "@adTimeChg",
                                "0",
                                "@adTimeChg",
                                "0",
                                "0, 0, 0, 0, 0")).Append("); SELECT SCOPE_IDENTITY();");

                            // A null acName is stored as an empty string; the other values are
                            // bound unchanged.
                            var insertParameters = new
                            {
                                acName = paymentMethod.acName ?? string.Empty,
                                acFiscalGroup = paymentMethod.acFiscalGroup,
                                acPayMethod = paymentMethod.acPayMethod,
                                adTimeChg = paymentMethod.adTimeChg
                            };

                            /// EXECUTION
                            int resultInsertId = await connection.ExecuteScalarAsync<int>(queryBuilder.ToString(), insertParameters, transaction);

                            /// RESULT SUCCESS PROCESSING
                            rowIdCodes.Add(new RowIdCodeData { Id = resultInsertId, Code = paymentMethod.acPayMethod });
                            numberOfRowsAffected += 1;
                        }
                    }

                    // UPDATE PAYMENT METHODS IN PANTHEON
                    if (pantheonPaymentMethodsToUpdate.Any())
                    {
                        /// QUERY CONSTRUCTION
                        string updateQuery = string.Format(
                            _UPDATE_PAYMENT_METHOD_QUERY,
                            "@anQId",
                            "@acName",
                            "@acFiscalGroup",
                            "@adTimeChg",
                            "0");

                        // Passing a list of parameter objects makes Dapper run the UPDATE once per
                        // element and return the summed affected-row count; an anQId that matches
                        // nothing adds 0 and raises no error.
                        var updateParameters = pantheonPaymentMethodsToUpdate.Select(paymentMethod => new
                        {
                            anQId = paymentMethod.anQId,
                            acName = paymentMethod.acName ?? string.Empty,
                            acFiscalGroup = paymentMethod.acFiscalGroup,
                            adTimeChg = paymentMethod.adTimeChg
                        }).ToList();

                        /// EXECUTION
                        int resultUpdateAffectedRows = await connection.ExecuteAsync(updateQuery, updateParameters, transaction);

                        /// RESULT SUCCESS PROCESSING
                        numberOfRowsAffected += resultUpdateAffectedRows;
                    }

                    transaction.Commit();

                    return rowIdCodes;
                }
            }
            catch (SqlException e)
            {
                return null;
            }
        }
    }
}
