using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Contracts.DataContracts.ServiceMessages;
using PantheonApi.Contracts.ServiceContracts;
using PantheonApi.Managers.Pantheon;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PantheonApi.Services
{
    public class SubjectsService : ISubjectsService
    {
        private readonly SubjectManager _subjectManager;

        public SubjectsService()
        {
            _subjectManager = new SubjectManager();
        }

        public Task<tRA_SubjectsWithDeletes_DestinationContract> GetSubjectsAsync(GetSubjectsServiceRequest request)
        {
            return _subjectManager.GetSubjectsAsync(request.EncryptedDestinationConnectionString, request.From, request.To, request.Skip, request.Take);
        }

        public Task<PrimaryKeyStringChangesData> GetPrimaryKeyChanges(GetPrimaryKeyChangesRequest request)
        {
            return _subjectManager.GetSubjectPrimaryKeyChanges(request.EncryptedDestinationConnectionString, request.From, request.To);
        }

        public Task<IEnumerable<tRA_SetSubj_DestinationContract>> GetSubjectsByCodesAsync(GetByCodeServiceRequest request)
        {
            return _subjectManager.GetSubjectsByCodesAsync(request.EncryptedDestinationConnectionString, request.Codes);
        }

        public Task<DataTransferResponse> TransferSubjectsAsync(string dataLink, IEnumerable<tHE_SetSubj_DestinationContract> subjectsToInsert, IEnumerable<tHE_SetSubj_DestinationContract> subjectsToUpdate)
        {
            return _subjectManager.TransferSubjectsAsync(dataLink, subjectsToInsert, subjectsToUpdate);
        }

        public Task<IEnumerable<RowIdCodeData>> GetSubjectsIdCodeDataByCodesAsync(GetByCodeServiceRequest getByCodeRequest)
        {
            return _subjectManager.GetSubjectsIdCodeDataByCodesAsync(getByCodeRequest.EncryptedDestinationConnectionString, getByCodeRequest.Codes);
        }

        public Task<IEnumerable<tRA_SetSubj_DestinationContract>> GetSubjectsByIdsAsync(GetByIdsServiceRequest request)
        {
            return _subjectManager.GetSubjectsByIdsAsync(request.EncryptedDestinationConnectionString, request.Ids);
        }
    }
}
