/*
 * Renders a status page, open only to the two listed roles, showing the API product version, the
 * Pantheon database build and the current revision. Index reads the executing assembly's product
 * version and asks the repository for the last version record, whose build number is then shifted.
 * It reads a revision file from the bin folder and strips that build prefix from the text. All
 * three values reach the view through ViewBag.
 */
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Web.Mvc;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;

namespace PantheonApi.SyncApi.Controllers
{
    [Authorize(Roles = "Telbevia, Administrator")]
    public class HomeController : Controller
    {
        private const string REVISION_FILE_NAME = "CurrentPantheonRevisionNumber.txt";
        private readonly IPantheonInfoRepository _pantheonInfoRepository;

        public HomeController(IPantheonInfoRepository pantheonInfoRepository)
        {
            _pantheonInfoRepository = pantheonInfoRepository;
        }

        /// <summary>
        /// Used when no repository is supplied, this creates a concrete PantheonInfoRepository.
        /// </summary>
        public HomeController()
            : this(new PantheonInfoRepository())
        {
        }
        
        public async Task<ActionResult> Index()
        {
            var fvi = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var assemblyVersion = fvi.ProductVersion;
            var lastVersionInfo = await _pantheonInfoRepository.GetLastVersion();
            var buildVersion = GetPantheonVersioning(lastVersionInfo.anBuildNo);
            var fileVersion = string.Join("", assemblyVersion.Split('.'));

            ViewBag.VersionAPI = fileVersion;
            ViewBag.VersionDB = buildVersion;

            var currentRevisionInfo = GetCurrentRevisionInfo();
            // For build 1000123 and file text "1000123_r5_fix", this gives "r5 fix". If the text
            // does not contain the prefix, it is shown as read, with underscores kept.
            var revision = currentRevisionInfo.Replace($"{buildVersion}_", string.Empty);
            if (revision != currentRevisionInfo)
            {
                revision = revision.Replace("_", " ");
            }
            ViewBag.CurrentRevision = revision;

            return View();
        }

        private int GetPantheonVersioning(int buildNo)
        {
            // Buildy bazy danych Pantheon od 600000 w górę przesuwamy o 400000.
            if (buildNo > 0 && buildNo >= 600000)
            {
                buildNo += 400000;
            }
            return buildNo;
        }

        private string GetCurrentRevisionInfo()
        {
            var fileName = $"~/bin/{REVISION_FILE_NAME}";
            var path = Server.MapPath(fileName);
            var currentRevision = string.Empty;

            if (System.IO.File.Exists(path))
            {
                // If the file is missing, the result is an empty string and the page shows an
                // empty revision.
                currentRevision = System.IO.File.ReadAllText(path);
            }

            return currentRevision;
        }
    }
}
