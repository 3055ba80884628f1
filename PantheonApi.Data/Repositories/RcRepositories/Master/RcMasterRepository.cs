using Dapper;
using PantheonApi.Data.DbModels.RC.Master;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.RcRepositories.Master
{
    public class RcMasterRepository
    {
        private readonly string _connectionString = ConfigurationManager.ConnectionStrings["RcMasterDBConnection"]?.ConnectionString;

        private const string _INSERT_SYNC_ERROR_LOG_QUERY = @"
            INSERT INTO [dbo].[tRA_SyncErrorLog] ([site_id],[exceptionMessage],[data],[created])
            VALUES (@site_id, @exceptionMessage, @data, @created); ";

        private const string _INSERT_SYNC_ERROR_DATA_QUERY = @"
            INSERT INTO [dbo].[tRA_SyncErrorData] ([site_id],[referred_id],[type],[message],[data],[created])
            VALUES (@site_id, @referred_id, @type, @message, @data, @created); ";

        public async Task<vRA_LastSyncStatus> GetApiUserAsync(int masterSiteId)
        {
            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                return await conn.QueryFirstOrDefaultAsync<vRA_LastSyncStatus>("SELECT * FROM [dbo].[vRA_LastSyncStatus] WHERE [site_id] = @masterSiteId", new { masterSiteId });
            }
        }

        public Task<int> InsertSyncErrorLog(int? masterSiteId, string status, string message, DateTime time)
        {
            return ExecuteAsync(_INSERT_SYNC_ERROR_LOG_QUERY, new tRA_SyncErrorLog { site_id = masterSiteId, exceptionMessage = status, data = message, created = time });
        }

        public Task<int> InsertSyncErrorDataLog(int masterSiteId, ErrorDataType type, string message, int? referred_id = null, string data = null)
        {
            return InsertMultipleSyncErrorDataLog(new[] { new tRA_SyncErrorData { site_id = masterSiteId, type = type.ToString(), message = message, referred_id = referred_id, data = data, created = DateTime.Now } });
        }

        public Task<int> InsertMultipleSyncErrorDataLog(IEnumerable<tRA_SyncErrorData> errors)
        {
            return ExecuteAsync(_INSERT_SYNC_ERROR_DATA_QUERY, errors);
        }

        // Callers log from their catch blocks: a failing log returns -1 instead of hiding their own error.
        private async Task<int> ExecuteAsync(string query, object param)
        {
            try
            {
                using (var conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    return await conn.ExecuteAsync(query, param);
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
