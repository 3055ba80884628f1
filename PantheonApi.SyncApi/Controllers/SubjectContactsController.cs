/*
 * Returns subject contacts as a DataTable, taken directly from the injected IPantheonUserManager
 * behind the class-level authentication filter. The action takes no parameters and does not
 * reshape the result.
 */
using PantheonApi.Managers.Pantheon.Interfaces;
using PantheonApi.SyncApi.Filters;
using System.Data;
using System.Web.Http;

namespace PantheonApi.SyncApi.Controllers
{
    [RoutePrefix("api")]
    [PantheonApiAuthenticationFilter]
    public class SubjectContactsController : ApiController
    {
        private readonly IPantheonUserManager _pantheonUserManager;
        public SubjectContactsController(IPantheonUserManager pantheonUserManager)
        {
            _pantheonUserManager = pantheonUserManager;
        }
        public DataTable Get()
        {
            return _pantheonUserManager.GetSubjectContacts();
        }
    }
}
