/*
 * Loads country rows (id, name, code) from the country table, either by a list of ids or by a list
 * of country codes, using Dapper over a new SqlConnection on each call. Both lookups share the
 * same column list, table name and failure handling. On failure the exception message is written
 * to the sync error log through RcMasterRepository and null is returned, so callers must tell a
 * failed lookup (null) from one that found nothing (an empty sequence).
 */
using Dapper;
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.DbModels.RC.Master;
using PantheonApi.Data.Repositories.RcRepositories.Master;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.RcRepositories
{
    public class RcCountryRepository
    {
        private readonly string _connectionString;
        private readonly string _countryTableName = "[dbo].[tRA_SetCountry]";
        private readonly string _countrySelectColumns = "[anCountryId], [acCountry], [acCountryCode]";


        public RcCountryRepository(string connectionString)
        {
            _connectionString = connectionString;
        }


        /// <summary>
        /// GetCountryByIdsAsync
        /// </summary>        
        /// <returns></returns>
        public async Task<IEnumerable<tRA_SetCountry>> GetCountryByIdsAsync(int localSiteId, List<int> ids)
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(_connectionString))
                {
                    // Dapper expands IN @Ids into one parameter per list element, so a list of 3
                    // ids becomes IN (@Ids1,@Ids2,@Ids3), and an empty list matches no rows; the
                    // table and column names come from fixed fields.
                    string query = $"SELECT {_countrySelectColumns} FROM {_countryTableName} WHERE [anCountryId] IN @Ids";

                    sqlConnection.Open();

                    // QueryAsync buffers all rows by default, so the returned sequence is fully
                    // read before the connection is closed and disposed.
                    var countries = await sqlConnection
                        .QueryAsync<tRA_SetCountry>(query, new { Ids = ids });

                    sqlConnection.Close();

                    return countries;
                }
            }
            catch (SqlException ex)
            {
                // SqlException is caught before the general handler so that database errors get
                // their own log text; both paths log with a null first argument and the current
                // local time.
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "Error loading countries by id.", DateTime.Now);

                return null;
            }
            catch (Exception ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "General error while loading countries by id.", DateTime.Now);

                return null;
            }
        }

        public async Task<IEnumerable<tRA_SetCountry>> GetCountryByISOCodesAsync(int localSiteId, List<string> codes)
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(_connectionString))
                {
                    // Matching is on acCountryCode as stored, with the codes list expanded the
                    // same way as the ids list above.
                    string query = $"SELECT {_countrySelectColumns} FROM {_countryTableName} WHERE [acCountryCode] IN @Codes";

                    sqlConnection.Open();

                    var countries = await sqlConnection
                        .QueryAsync<tRA_SetCountry>(query, new { Codes = codes });

                    sqlConnection.Close();

                    return countries;
                }
            }
            catch (SqlException ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "Error loading countries by code.", DateTime.Now);

                return null;
            }
            catch (Exception ex)
            {
                var rcRepo = new RcMasterRepository();

                await rcRepo.InsertSyncErrorLog(null, ex.Message, "General error while loading countries by code.", DateTime.Now);

                return null;
            }
        }
    }
}
