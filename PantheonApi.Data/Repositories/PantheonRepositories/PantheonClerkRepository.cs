/*
 * Reads the current database user's id by calling a scalar SQL function over a fresh connection
 * opened for each call, and returns 0 when SQL Server reports an error.
 */
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Dapper;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    public class PantheonClerkRepository
    {
        private readonly string _connectionString;


        public PantheonClerkRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        ///     Gets the user id currently connected to the pantheon database
        /// </summary>
        /// <returns>The id of the current user</returns>
        public async Task<object> GetCurrentUserId()
        {
            try
            {
                // The using block disposes the connection only after the awaited scalar completes.
                using (var objConnection = new SqlConnection(_connectionString))
                {
                    objConnection.Open();
                    var cmdText = "SELECT [dbo].[fPA_UserGetCurrentUserId]()";
                    var command = new SqlCommand(cmdText, objConnection);
                    // The result is returned as object, so callers must cast it.
                    return await command.ExecuteScalarAsync();
                }
            }
            catch (SqlException)
            {
                // A boxed int 0 stands in for any SqlException.
                return 0;
            }
        }
    }
}
