/*
 * Reads, inserts and updates warehouse stock rows over a new SqlConnection on each call. Reads
 * filter on product_id with a Dapper-expanded IN list. Inserts send multi-row INSERT statements in
 * batches: only the uid is bound as a parameter, and the other values are written as SQL text
 * through SqlParameterHelper.ToSqlString or ToString. Updates send all rows as one batch of UPDATE
 * statements. On failure each method logs the message through RcMasterRepository and returns null
 * for the read, -1 for SqlException and -2 for other exceptions.
 */
using Dapper;
using PantheonApi.Common;
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.Repositories.RcRepositories.Master;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.RcRepositories
{
    public class RcStockRepository
    {
        private readonly string _connectionString;
        private readonly string _stockTableName = "[dbo].[tRA_Stock]";
        private readonly string _stockSelectColumns = "[warehouse_item_id], [warehouse_item_uid], [site_id], [warehouse_id], [product_id], [quantity], [version_uts]";
        /// <summary>
        /// The insert list leaves out warehouse_item_id, so that value comes from the database; the
        /// select list includes it because updates target rows by it.
        /// </summary>
        private readonly string _stockInsertColumns = "[warehouse_item_uid], [site_id], [warehouse_id], [product_id], [quantity], [version_uts]";

        public RcStockRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<IEnumerable<tRA_Stock>> GetStockByItemIdsAsync(int localSiteId, List<int> itemIds)
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(_connectionString))
                {
                    // itemIds are matched against product_id; an empty list matches no rows.
                    string query = $"SELECT {_stockSelectColumns} FROM {_stockTableName} WHERE [product_id] IN @itemIds";

                    sqlConnection.Open();

                    var stock = await sqlConnection
                        .QueryAsync<tRA_Stock>(query, new { itemIds = itemIds });

                    sqlConnection.Close();

                    return stock;
                }
            }
            catch (SqlException ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "Error loading stock by item code.", DateTime.Now);

                return null;
            }
            catch (Exception ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "General error while loading stock by item code.", DateTime.Now);

                return null;
            }
        }

        public async Task<int> InsertStockAsync(int localSiteId, List<tRA_Stock> rcStock)
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(_connectionString))
                {
                    // 1000 rows per statement keeps each INSERT within SQL Server's limit of 1000
                    // row value expressions in one VALUES list. With one parameter per row, it
                    // also stays under the 2100-parameter limit.
                    const int batchSize = 1000;
                    // Declared outside the batch loop so that parameter names keep counting across
                    // batches; for example, the first row of the second batch binds
                    // warehouse_item_uid1000.
                    int parameterIndex = 0;
                    int rowsAffected = 0;

                    sqlConnection.Open();

                    // With 2500 rows the loop runs at batchStart 0, 1000 and 2000, sending 1000,
                    // 1000 and 500 rows; an empty list runs no batch and returns 0. Each batch is
                    // its own statement, so batches already sent stay inserted if a later one
                    // fails.
                    for (int batchStart = 0; batchStart < rcStock.Count; batchStart += batchSize)
                    {
                        StringBuilder query = new StringBuilder();
                        query.AppendFormat("INSERT INTO {0}({1}) VALUES ", _stockTableName, _stockInsertColumns);

                        var parameters = new DynamicParameters();

                        foreach (var stock in rcStock.Skip(batchStart).Take(batchSize))
                        {
                            // Only the uid string is bound, with null sent as an empty string; the
                            // other values are appended as text in the column order of
                            // _stockInsertColumns.
                            string uidParameter = "warehouse_item_uid" + parameterIndex++;
                            parameters.Add(uidParameter, stock.warehouse_item_uid ?? string.Empty);

                            query.Append("(")
                                .Append(string.Join(",",
                                "@" + uidParameter,
                                stock.site_id.ToString(),
                                stock.warehouse_id.ToString(),
                                stock.product_id.ToString(),
                                SqlParameterHelper.ToSqlString(stock.quantity),
                                SqlParameterHelper.ToSqlString(stock.version_uts)))
                                .Append("),");
                        }

                        // Removes the comma after the last row group; each batch has at least one
                        // row, so the removed character is always that comma.
                        query.Remove(query.Length - 1, 1);

                        rowsAffected += await sqlConnection.ExecuteAsync(query.ToString(), parameters);
                    }

                    sqlConnection.Close();

                    return rowsAffected;
                }
            }
            catch (SqlException ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "Error inserting stock.", DateTime.Now);
                return -1;
            }
            catch (Exception ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "General error while inserting stock.", DateTime.Now);
                return -2;
            }
        }

        public async Task<int> UpdateStockAsync(int localSiteId, List<tRA_Stock> rcStockToUpdate)
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(_connectionString))
                {
                    StringBuilder query = new StringBuilder();

                    foreach (var stock in rcStockToUpdate)
                    {
                        // Each row adds its own UPDATE statement ending in a semicolon, keyed on
                        // warehouse_item_id, that changes only quantity and version_uts, with the
                        // values written as literals.
                        query.AppendFormat("UPDATE {0} SET ", _stockTableName)
                            .Append("[quantity] = ").Append(SqlParameterHelper.ToSqlString(stock.quantity))
                            .Append(",[version_uts] = ").Append(SqlParameterHelper.ToSqlString(stock.version_uts))
                            .AppendFormat(" WHERE [warehouse_item_id] = {0}; ", stock.warehouse_item_id.ToString());
                    }

                    sqlConnection.Open();

                    // The whole batch runs as one command in a single round trip, and the returned
                    // count is the total affected across the statements. No transaction is opened,
                    // so statements before a failing one keep their effect.
                    var rowsAffected = await sqlConnection.ExecuteAsync(query.ToString());

                    sqlConnection.Close();

                    return rowsAffected;
                }
            }

            catch (SqlException ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "Error updating stock.", DateTime.Now);

                return -1;
            }
            catch (Exception ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "General error while updating stock.", DateTime.Now);

                return -2;
            }
        }
    }
}
