/*
 * Exposes payment-method synchronization endpoints under versioned routes. Most actions turn the
 * route's build and revision into a system version string through SystemVersionHelper, copy the
 * caller's data link and filter fields into a service request, and await the matching IDataService
 * method. Transfer is the exception: it hands its inputs straight to the service and uses no
 * version. The controller holds one DataService, created in its constructor rather than injected.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Contracts.DataContracts.ServiceMessages;
using PantheonApi.Contracts.ServiceContracts;
using PantheonApi.Services;
using PantheonApi.SyncApi.Filters;
using System.Web.Http;
using PantheonApi.Contracts.DataContracts.Pantheon;

namespace PantheonApi.SyncApi.Controllers
{
    /// <summary>
    /// Every route below resolves under "api". For example, build 12 and revision 3 give
    /// api/b12/r3/PaymentMethods/Get. The authentication filter runs before each action.
    /// </summary>
    [RoutePrefix("api")]
    [PantheonApiAuthenticationFilter]
    public class DataController : ApiController
    {
        /// <summary>
        /// Created in the parameterless constructor, so each controller instance gets its own
        /// DataService.
        /// </summary>
        private IDataService _dataService;

        public DataController()
        {
            this._dataService = new DataService();
        }

        [HttpPost]
        [Route("b{build:int}/r{revision:int}/PaymentMethods/Get")]
        public async Task<tRA_PaymentMethodsWithDeletes_DestinationContract> GetPaymentMethodsAsync(int build, int revision, ApiSyncFilterRequest request)
        {
            var serviceRequest = new GetPaymentMethodsServiceRequest();
            // The build and revision route segments are combined into one formatted version, and
            // the service sees only that string form.
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            // DataLink is passed on unchanged as the encrypted destination connection string;
            // nothing in this controller decrypts it.
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.From = request.From;
            serviceRequest.To = request.To;
            serviceRequest.Skip = request.Skip;
            serviceRequest.Take = request.Take;
            // If the body omits IncludeDeleted, it is treated as false, so deleted rows come back
            // only when the caller asks for them.
            serviceRequest.IncludeDeleted = request.IncludeDeleted ?? false;
            return await this._dataService.GetPaymentMethodsAsync(serviceRequest);
        }

        [HttpPost]
        [Route("b{build:int}/r{revision:int}/PaymentMethods/GetByCodes")]
        public async Task<IEnumerable<tRA_SetPayMet_DestinationContract>> GetPaymentMethodsByCodesAsync(int build, int revision, ApiCodesRequest request)
        {
            // GetByCodes and GetMapByCodes build identical requests. They differ only in the
            // service call: this one returns full payment-method contracts, and GetMapByCodes
            // returns row id and code pairs.
            var serviceRequest = new GetByCodeServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Codes = request.Codes;
            return await this._dataService.GetPaymentMethodsByCodesAsync(serviceRequest);
        }

        [HttpPost]
        [Route("b{build:int}/r{revision:int}/PaymentMethods/GetByIds")]
        public async Task<IEnumerable<tRA_SetPayMet_DestinationContract>> GetByIdsAsync(int build, int revision, ApiIdsRequest request)
        {
            // Ids from the body are copied over as they are; no check for empty or duplicate ids
            // happens here.
            var serviceRequest = new GetByIdsServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Ids = request.Ids;
            return await this._dataService.GetPaymentMethodsByIdsAsync(serviceRequest);
        }

        [HttpPost]
        [Route("b{build:int}/r{revision:int}/PaymentMethods/GetMapByCodes")]
        public async Task<IEnumerable<RowIdCodeData>> GetMapByCodesAsync(int build, int revision, ApiCodesRequest request)
        {
            var serviceRequest = new GetByCodeServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Codes = request.Codes;
            return await this._dataService.GetPaymentMethodsIdCodeDataByCodesAsync(serviceRequest);
        }

        [HttpPost]
        [Route("b{build:int}/r{revision:int}/PaymentMethods/GetPrimaryKeyChanges")]
        public async Task<PrimaryKeyStringChangesData> GetPrimaryKeyChangesAsync(int build, int revision, ApiPrimaryKeyChangesRequest request)
        {
            // Only the From/To window goes into this request, since it carries no Skip, Take or
            // IncludeDeleted.
            var serviceRequest = new GetPrimaryKeyChangesRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.From = request.From;
            serviceRequest.To = request.To;
            return await this._dataService.GetPaymentMethodPrimaryKeyChanges(serviceRequest);
        }

        [HttpPost]
        [Route("b{build:int}/r{revision:int}/PaymentMethods/Transfer")]
        public async Task<DataTransferResponse> TransferPaymentMethodsAsync(int build, int revision, TransferPaymentMethodsRequest request)
        {
            // The route's build and revision are not used here. The data link and both the insert
            // and update lists go to the service exactly as posted.
            return await this._dataService.TransferPaymentMethodsAsync(request.DataLink, request.PaymentMethodsToInsert, request.PaymentMethodsToUpdate);
        }
    }
}
