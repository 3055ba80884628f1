/*
 * Declares payment method access: a request-based read that returns a WithDeletes wrapper, lookups
 * by codes and by ids, id/code pairs looked up by codes, primary-key changes, and a transfer under
 * a dataLink string.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Contracts.DataContracts.ServiceMessages;

namespace PantheonApi.Contracts.ServiceContracts
{
	public interface IDataService
	{
		Task<tRA_PaymentMethodsWithDeletes_DestinationContract> GetPaymentMethodsAsync(GetPaymentMethodsServiceRequest request);

		Task<IEnumerable<tRA_SetPayMet_DestinationContract>> GetPaymentMethodsByCodesAsync(GetByCodeServiceRequest request);

		/// <summary>
		/// The read methods return tRA_ contracts, but this transfer takes tHE_ contracts, which
		/// are a different type. Inserts and updates are passed as two separate sequences.
		/// </summary>
		Task<DataContracts.Pantheon.DataTransferResponse> TransferPaymentMethodsAsync(string dataLink, IEnumerable<tHE_SetPayMet_DestinationContract> paymentMethodsToInsert, IEnumerable<tHE_SetPayMet_DestinationContract> paymentMethodsToUpdate);

		Task<IEnumerable<RowIdCodeData>> GetPaymentMethodsIdCodeDataByCodesAsync(GetByCodeServiceRequest getByCodeRequest);

		Task<IEnumerable<tRA_SetPayMet_DestinationContract>> GetPaymentMethodsByIdsAsync(GetByIdsServiceRequest request);

        Task<PrimaryKeyStringChangesData> GetPaymentMethodPrimaryKeyChanges(GetPrimaryKeyChangesRequest getPkChangesRequest);
    }
}
