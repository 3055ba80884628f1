/*
 * Declares subject access in the same shape as the other catalogue contracts: a request-based read
 * that returns a WithDeletes wrapper, lookups by codes and by ids, id/code pairs looked up by
 * codes, primary-key changes, and a transfer of separate insert and update sequences of tHE_
 * contracts under a dataLink string.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Contracts.DataContracts.ServiceMessages;


namespace PantheonApi.Contracts.ServiceContracts
{
    public interface ISubjectsService
    {
        Task<tRA_SubjectsWithDeletes_DestinationContract> GetSubjectsAsync(GetSubjectsServiceRequest request);

        /// <summary>
        /// Takes the shared GetPrimaryKeyChangesRequest and returns PrimaryKeyStringChangesData,
        /// like the entity-named variants in the item and payment method contracts.
        /// </summary>
        Task<PrimaryKeyStringChangesData> GetPrimaryKeyChanges(GetPrimaryKeyChangesRequest request);

        Task<IEnumerable<tRA_SetSubj_DestinationContract>> GetSubjectsByCodesAsync(GetByCodeServiceRequest request);

        Task<DataTransferResponse> TransferSubjectsAsync(string dataLink, IEnumerable<tHE_SetSubj_DestinationContract> subjectsToInsert, IEnumerable<tHE_SetSubj_DestinationContract> subjectsToUpdate);

        Task<IEnumerable<RowIdCodeData>> GetSubjectsIdCodeDataByCodesAsync(GetByCodeServiceRequest getByCodeRequest);

        Task<IEnumerable<tRA_SetSubj_DestinationContract>> GetSubjectsByIdsAsync(GetByIdsServiceRequest getByIdsRequest);
    }
}
