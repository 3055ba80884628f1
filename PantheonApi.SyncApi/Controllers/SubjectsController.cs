/*
 * Exposes POST endpoints under api/b{build}/r{revision}/Subjects that copy each request body into
 * a service request object, await the subjects service and return its result unchanged. The read
 * endpoints turn build and revision into a system version string with SystemVersionHelper and pass
 * the body's DataLink on as the encrypted destination connection string. The transfer endpoint
 * hands DataLink and the insert and update lists straight to the service. All actions share the
 * one service instance that the constructor creates.
 */
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Contracts.DataContracts.ServiceMessages;
using PantheonApi.Contracts.ServiceContracts;
using PantheonApi.Services;
using PantheonApi.SyncApi.Filters;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;

namespace PantheonApi.SyncApi.Controllers
{
    /// <summary>
    /// The filter runs before every action in the class, and the prefix joins each action's
    /// template, so api/b5/r2/Subjects/Get binds build=5 and revision=2; the int constraints stop
    /// non-numeric segments from matching.
    /// </summary>
    [PantheonApiAuthenticationFilter]
    [RoutePrefix("api")]
    public class SubjectsController : ApiController
    {
        /// <summary>
        /// Created in the constructor, not injected, so each controller instance owns its own
        /// SubjectsService.
        /// </summary>
        private ISubjectsService _subjectsService;

        public SubjectsController()
        {
            _subjectsService = new SubjectsService();
        }

        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Subjects/Get")]
        public async Task<tRA_SubjectsWithDeletes_DestinationContract> GetSubjectsAsync(int build, int revision,
            [FromBody] ApiSyncFilterRequest request)
        {
            // From/To and Skip/Take pass through unchanged for the time window and paging; an
            // omitted IncludeDeleted becomes false, so deleted rows come back only when the caller
            // asks.
            var filter = new GetSubjectsServiceRequest()
            {
                SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision),
                EncryptedDestinationConnectionString = request.DataLink,
                From = request.From,
                To = request.To,
                Skip = request.Skip,
                Take = request.Take,
                IncludeDeleted = request.IncludeDeleted ?? false,
            };
            var result = await _subjectsService.GetSubjectsAsync(filter);
            return result;
        }

        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Subjects/GetPrimaryKeyChanges")]
        public async Task<PrimaryKeyStringChangesData> GetSubjectPrimaryKeyChangesAsync(int build, int revision,
            [FromBody] ApiPrimaryKeyChangesRequest request)
        {
            // Same version and connection mapping as the subjects query, but only the From/To
            // window, with no paging or deleted flag.
            var filter = new GetPrimaryKeyChangesRequest
            {
                SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision),
                EncryptedDestinationConnectionString = request.DataLink,
                From = request.From,
                To = request.To
            };
            var result = await _subjectsService.GetPrimaryKeyChanges(filter);
            return result;
        }

        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Subjects/GetByCodes")]
        public async Task<IEnumerable<tRA_SetSubj_DestinationContract>> GetSubjectsByCodesAsync(int build, int revision,
            [FromBody] ApiCodesRequest request)
        {
            // Codes are forwarded as given, and the service returns full subject contracts for
            // them.
            var filter = new GetByCodeServiceRequest
            {
                SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision),
                EncryptedDestinationConnectionString = request.DataLink,
                Codes = request.Codes
            };
            var result = await _subjectsService.GetSubjectsByCodesAsync(filter);
            return result;
        }

        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Subjects/GetByIds")]
        public async Task<IEnumerable<tRA_SetSubj_DestinationContract>> GetSubjectsByIdsAsync(int build, int revision,
            [FromBody] ApiIdsRequest request)
        {
            // Looks subjects up by row Ids instead of codes, with the same version and connection
            // mapping.
            var filter = new GetByIdsServiceRequest
            {
                SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision),
                EncryptedDestinationConnectionString = request.DataLink,
                Ids = request.Ids
            };
            var result = await _subjectsService.GetSubjectsByIdsAsync(filter);
            return result;
        }

        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Subjects/GetMapByCodes")]
        public async Task<IEnumerable<RowIdCodeData>> GetSubjectsMapByCodesAsync(int build, int revision,
            [FromBody] ApiCodesRequest request)
        {
            // Builds the same request as GetByCodes but calls a different service method, which
            // returns RowIdCodeData pairs instead of full contracts.
            var filter = new GetByCodeServiceRequest
            {
                SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision),
                EncryptedDestinationConnectionString = request.DataLink,
                Codes = request.Codes
            };
            var result = await _subjectsService.GetSubjectsIdCodeDataByCodesAsync(filter);
            return result;
        }

        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Subjects/Transfer")]
        public async Task<DataTransferResponse> TransferSubjectsAsync(int build, int revision,
            [FromBody] TransferSubjectsRequest request)
        {
            // The route binds build and revision but this call does not use them, so no system
            // version reaches the transfer.
            var response = await _subjectsService.TransferSubjectsAsync(request.DataLink, request.SubjectsToInsert, request.SubjectsToUpdate);
            return response;
        }
    }
}
