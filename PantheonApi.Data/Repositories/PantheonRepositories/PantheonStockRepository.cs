using Dapper;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.Queries;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    public class PantheonStockRepository
    {
        private readonly string _connectionString;

        public PantheonStockRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<IEnumerable<tHE_Stock_Db>> GetStockAsync(DateTime? from, DateTime? to, int? skip, int? take)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    connection.Open();

                    return await connection.QueryAsync<tHE_Stock_Db>(QueryHelper.GenerateSearchStockCommandDefinition(from, to, skip, take));
                }
            }
            catch (SqlException e)
            {
                return null;
            }
        }
    }
}
