/*
 * Accepts authenticated POST requests carrying cash registers and hands the request's data link
 * and register list to a cash registers service, returning that service's transfer response
 * unchanged.
 */
using PantheonApi.Contracts.ServiceContracts;
using PantheonApi.SyncApi.Filters;
using System.Threading.Tasks;
using System.Web.Http;
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Services;

namespace PantheonApi.SyncApi.Controllers
{
    [PantheonApiAuthenticationFilter]
    [RoutePrefix("api")]
    public class CashRegistersController : ApiController
    {
        private ICashRegistersService _cashRegistersService;
        public CashRegistersController()
        {
            // Each controller instance creates its own concrete service; there is no constructor
            // that accepts another implementation.
            _cashRegistersService = new CashRegistersService();
        }

        [HttpPost]
        [Route("b{build:int}/r{revision:int}/CashRegisters/Transfer")]
        public async Task<DataTransferResponse> TransferCashRegistersAsync(int build, int revision, [FromBody]TransferCashRegistersRequest request)
        {
            // Build and revision only have to be integers for the route to match; neither value is
            // passed on to the service.
            return await _cashRegistersService.InsertCashRegistersAsync(request.DataLink, request.CashRegisters);
        }
    }
}
