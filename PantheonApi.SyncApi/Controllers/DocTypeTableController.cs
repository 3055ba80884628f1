/*
 * Returns the table that IPantheonUserManager builds for the document type given in the request,
 * as a DataTable. The manager is supplied through the constructor, and the class-level
 * authentication filter guards access.
 */
using PantheonApi.Managers.Pantheon.Interfaces;
using PantheonApi.SyncApi.Filters;
using System.Data;
using System.Web.Http;

namespace PantheonApi.SyncApi.Controllers
{
    [RoutePrefix("api")]
    [PantheonApiAuthenticationFilter]
    public class DocTypeTableController : ApiController
    {
        private readonly IPantheonUserManager _pantheonUserManager;
        public DocTypeTableController(IPantheonUserManager pantheonUserManager)
        {
            _pantheonUserManager = pantheonUserManager;
        }
        public DataTable Get(string docType)
        {
            return _pantheonUserManager.GetDocTypeTable(docType);
        }
    }
}
