/*
 * Accepts authenticated POST requests carrying invoices and passes the request's data link and
 * invoice list to an invoices service, returning that service's transfer response.
 */
using System.Threading.Tasks;
using System.Web.Http;
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.ServiceContracts;
using PantheonApi.Services;
using PantheonApi.SyncApi.Filters;

namespace PantheonApi.SyncApi.Controllers
{
    [PantheonApiAuthenticationFilter]
    [RoutePrefix("api")]
    public class InvoicesController : ApiController
    {
        private IInvoicesService _invoicesService;

        public InvoicesController()
        {
            _invoicesService = new InvoicesService();
        }

        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Invoices/Transfer")]
        public async Task<DataTransferResponse> TransferInvoicesAsync(int build, int revision, [FromBody]TransferInvoicesRequest request)
        {
            // Build and revision only have to be integers for the route to match; neither value is
            // forwarded to the service.
            return await _invoicesService.InsertInvoicesAsync(request.DataLink, request.Invoices);
        }
    }
}
