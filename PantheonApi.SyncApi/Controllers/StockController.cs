/*
 * Exposes one versioned stock synchronization endpoint. It builds a GetStockServiceRequest from
 * the route's build and revision plus the body's data link, time window and paging values, then
 * awaits IStockService. That service is a StockService created in the constructor, one per
 * controller instance, and every call passes the authentication filter first.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Contracts.DataContracts.ServiceMessages;
using PantheonApi.Contracts.ServiceContracts;
using PantheonApi.Services;
using PantheonApi.SyncApi.Filters;
using System.Web.Http;

namespace PantheonApi.SyncApi.Controllers
{
    [RoutePrefix("api")]
    [PantheonApiAuthenticationFilter]
    public class StockController : ApiController
    {
        private IStockService _stockService;

        public StockController()
        {
            this._stockService = new StockService();
        }

        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Stock/Get")]
        public async Task<IEnumerable<tRA_Stock_DestinationContract>> GetStockAsync(int build, int revision, ApiSyncFilterRequest request)
        {
            var serviceRequest = new GetStockServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.From = request.From;
            serviceRequest.To = request.To;
            serviceRequest.Skip = request.Skip;
            // Skip and Take pass through unchanged. Unlike the payment-method request, there is no
            // IncludeDeleted flag to set here.
            serviceRequest.Take = request.Take;
            return await this._stockService.GetStockAsync(serviceRequest);
        }
    }
}
