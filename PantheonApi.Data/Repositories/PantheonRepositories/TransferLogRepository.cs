using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Dapper;
using PantheonApi.Data.DbModels.Pantheon;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    public class TransferLogRepository
    {
        private readonly string _connectionString;

        private const string _INSERT_TRANSFER_LOG_QUERY =
            @"
            INSERT INTO tPA_SyncTransferLog (acTableName, acMessage, acException, acType, acData, adCreated, acClientId)
            VALUES (@acTableName, @acMessage, @acException, @acType, @acData, @adCreated, @acClientId); ";

        public TransferLogRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        public Task InsertTransferLog(tPA_SyncTransferLog log)
        {
            return InsertTransferLog(new[] { log });
        }

        public async Task InsertTransferLog(IEnumerable<tPA_SyncTransferLog> logs)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                await connection.ExecuteAsync(_INSERT_TRANSFER_LOG_QUERY, logs);
            }
        }
    }
}
