using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using System.Data.SqlClient;
using System.Transactions;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    public class SynchronizationConfigurationRepository
    {
        private string _connectionString;

        public SynchronizationConfigurationRepository(string connectionString)
        {
            _connectionString = connectionString;
        }
    }
}
