/*
 * Looks up a single site row by its uid and returns its site_id and site_uid.
 */
using Dapper;
using PantheonApi.Data.DbModels.RC;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.RcRepositories
{
    public class RcSiteRepository
    {
        private readonly string _connectionString;
        private readonly string _siteTableName = "[dbo].[tRA_ComSite]";
        private readonly string _siteSelectColumns = "[site_id],[site_uid]";

        public RcSiteRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<tRA_ComSite> GetRcSiteByUid(string uid)
        {
            using (SqlConnection sqlConnection = new SqlConnection(_connectionString))
            {
                try
                {
                    // Returns the first matching row, or null when none matches. There is no catch
                    // here, so database errors go to the caller, and the finally block closes the
                    // connection either way.
                    string query = $"SELECT {_siteSelectColumns} FROM {_siteTableName} WHERE site_uid = @uid";
                    sqlConnection.Open();

                    return (await sqlConnection.QueryAsync<tRA_ComSite>(query, new { uid })).FirstOrDefault();
                }
                finally
                {
                    sqlConnection.Close();
                }
            }
        }
    }
}
