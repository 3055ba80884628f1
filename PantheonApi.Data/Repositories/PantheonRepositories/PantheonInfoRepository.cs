using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    public class PantheonInfoRepository : IPantheonInfoRepository
    {
        private const string _SELECT_LAST_VERSION_QUERY = @"
            SELECT TOP 1 [anBuildNo], [anRevision]
            FROM [dbo].[tPA_SysParamSys]
            ORDER BY [anBuildNo] DESC";

        private readonly string _connectionString;

        public PantheonInfoRepository()
            : this(System.Configuration.ConfigurationManager.ConnectionStrings[" telbevia - CentralDBConnection"].ConnectionString)
        {
        }

        public PantheonInfoRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<tPA_SysParamSys> GetLastVersion()
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                var result = await connection.QueryAsync<tPA_SysParamSys>(_SELECT_LAST_VERSION_QUERY);
                return result.FirstOrDefault() ?? new tPA_SysParamSys();
            }
        }
    }
}
