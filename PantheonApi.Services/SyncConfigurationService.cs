using PantheonApi.Contracts.ServiceContracts;

namespace PantheonApi.Services
{
    public class SyncConfigurationService : IPaSyncConfigurationService
    {
        public SyncConfigurationService()
        {
        }
    }
}
