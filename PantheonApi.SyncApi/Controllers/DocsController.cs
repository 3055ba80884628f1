/*
 * Serves the documentation page, open only to Datalab or Administrator users.
 */
namespace PantheonApi.SyncApi.Controllers
{
    using System.Web.Mvc;

    [Authorize(Roles = "Datalab, Administrator")]
    public class DocsController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
