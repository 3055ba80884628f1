/*
 * Lists Pantheon users by awaiting the injected IPantheonUserManager and returning its result
 * unchanged. The controller keeps no state beyond that manager, and every request passes the
 * class-level authentication filter first.
 */
using PantheonApi.Managers.Pantheon.Interfaces;
using PantheonApi.SyncApi.Filters;
using System.Threading.Tasks;
using System.Web.Http;

namespace PantheonApi.SyncApi.Controllers
{
    [RoutePrefix("api")]
    [PantheonApiAuthenticationFilter]
    public class PantheonUserController : ApiController
    {
        private readonly IPantheonUserManager _pantheonUserManager;
        public PantheonUserController(IPantheonUserManager pantheonUserManager)
        {
            _pantheonUserManager = pantheonUserManager;
        }
        public async Task<System.Collections.Generic.IEnumerable<PantheonApi.Contracts.DataContracts.Pantheon.PantheonUser>> Get()
        {
            return await _pantheonUserManager.GetUsers();
        }
    }
}
