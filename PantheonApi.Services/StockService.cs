using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Contracts.DataContracts.ServiceMessages;
using PantheonApi.Contracts.ServiceContracts;
using PantheonApi.Managers.Pantheon;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PantheonApi.Services
{
    public class StockService : IStockService
    {
        private StockManager _stockManager;

        public StockService()
        {
            _stockManager = new StockManager();
        }

        public Task<IEnumerable<tRA_Stock_DestinationContract>> GetStockAsync(GetStockServiceRequest request)
        {
            return _stockManager.GetStockAsync(request.EncryptedDestinationConnectionString, request.From, request.To, request.Skip, request.Take);
        }
    }
}
