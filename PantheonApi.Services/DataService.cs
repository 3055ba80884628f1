using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Contracts.DataContracts.ServiceMessages;
using PantheonApi.Contracts.ServiceContracts;
using PantheonApi.Managers.Pantheon;
using System.Collections.Generic;
using System.Threading.Tasks;
using PantheonApi.Contracts.DataContracts;

namespace PantheonApi.Services
{
    public class DataService : IDataService
    {
        private PaymentMethodManager _paymentMethodsManager;

        public DataService()
        {
            _paymentMethodsManager = new PaymentMethodManager();
        }
        public Task<PrimaryKeyStringChangesData> GetPaymentMethodPrimaryKeyChanges(GetPrimaryKeyChangesRequest request)
        {
            return _paymentMethodsManager.GetPaymentMethodPrimaryKeyChanges(request.EncryptedDestinationConnectionString, request.From, request.To);
        }

        public Task<tRA_PaymentMethodsWithDeletes_DestinationContract> GetPaymentMethodsAsync(GetPaymentMethodsServiceRequest request)
        {
            return _paymentMethodsManager.GetPaymentMethodsAsync(request.EncryptedDestinationConnectionString, request.From, request.To, request.Skip, request.Take);
        }

        public Task<IEnumerable<tRA_SetPayMet_DestinationContract>> GetPaymentMethodsByCodesAsync(GetByCodeServiceRequest request)
        {
            return _paymentMethodsManager.GetPaymentMethodsByCodesAsync(request.EncryptedDestinationConnectionString, request.Codes);
        }

        public Task<IEnumerable<tRA_SetPayMet_DestinationContract>> GetPaymentMethodsByIdsAsync(GetByIdsServiceRequest request)
        {
            return _paymentMethodsManager.GetPaymentMethodsByIdsAsync(request.EncryptedDestinationConnectionString, request.Ids);
        }

        public Task<IEnumerable<RowIdCodeData>> GetPaymentMethodsIdCodeDataByCodesAsync(GetByCodeServiceRequest getByCodeRequest)
        {
            return _paymentMethodsManager.GetPaymentMethodsIdCodeDataByCodesAsync(getByCodeRequest.EncryptedDestinationConnectionString, getByCodeRequest.Codes);
        }

        public Task<DataTransferResponse> TransferPaymentMethodsAsync(string dataLink, IEnumerable<tHE_SetPayMet_DestinationContract> paymentMethodsToInsert, IEnumerable<tHE_SetPayMet_DestinationContract> paymentMethodsToUpdate)
        {
            return _paymentMethodsManager.TransferPaymentMethodsAsync(dataLink, paymentMethodsToInsert, paymentMethodsToUpdate);
        }
    }
}
