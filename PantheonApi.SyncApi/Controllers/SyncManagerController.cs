/*
 * Serves admin pages for sync configuration: connection records, connected devices, per-table sync
 * parameters and the history of sync cycles for a device. Every action reads or writes through the
 * one repository set in the constructor. GET actions load a record or a list and render it, and
 * answer 404 where an edit target is missing. POST actions call a repository add or update method
 * that returns an error string; a non-blank string or an exception puts its text in TempData under
 * a per-form key and sends the user back to the form, otherwise to the matching list. List actions
 * page with PagedList, 50 parameter rows or 10 sync cycles per page.
 */
using System;
using System.Web.Mvc;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.SyncApi.Utils.PasswordEncryption;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonApi.Data.Repositories.PantheonRepositories;
using PantheonApi.Data.DbModels.Pantheon;
using System.Linq;
using PagedList;
using PantheonApi.Data;
using NLog;
using PantheonSync.Common;

namespace PantheonApi.SyncApi.Controllers
{
    /// <summary>
    /// MVC splits this role string on commas, so a user in either role is let in.
    /// </summary>
    [Authorize(Roles = "Telbevia, Administrator")]
    public class SyncManagerController : Controller
    {

        /// <summary>
        /// Only this repository is used by every action; it is assigned once and never replaced.
        /// </summary>
        private readonly IPantheonSyncManagerRepository _pantheonSyncManagerRepository;
        public SyncManagerController(IPantheonSyncManagerRepository pantheonSyncManagerRepository)
        {
            _pantheonSyncManagerRepository = pantheonSyncManagerRepository;
        }

        /// <summary>
        /// Lets MVC's default controller activator build the controller by creating the concrete
        /// repository; the other constructor accepts any implementation.
        /// </summary>
        public SyncManagerController() : this(new PantheonSyncManagerRepository())
        {
        }
    
        public ActionResult ConnectionSettings()
        {
            var connections = _pantheonSyncManagerRepository.GetConnections();  
            return View(connections);
        }

        public ActionResult CreateConnection()
        {
            return View();
        }
            
        [HttpPost]
        public ActionResult CreateConnection(GetUserConnectionString connection)
        {
            try
            {
                // A fresh key and salt are made only when a password was posted; otherwise the
                // PasswordKey and PasswordSalt bound from the form go to the repository as they
                // came.
                if (connection.Password != null)
                {
                    var passwordData = PasswordEncrypt.Generate(connection.Password);
                    connection.PasswordKey = passwordData.Key;
                    connection.PasswordSalt = passwordData.Salt;
                }

                // A blank or whitespace result means the connection was added; any other text is a
                // validation message.
                string errors = _pantheonSyncManagerRepository.AddConnection(connection);

                if (!string.IsNullOrWhiteSpace(errors))
                {
                    // Handle the validation errors here
                    TempData["Create-Connection"] = errors;

                    // The form is rendered directly instead of redirecting, so the values the user
                    // entered stay on screen along with the TempData message.
                    return View("CreateConnection", connection);
                }
                return RedirectToAction("ConnectionSettings");

            }
            catch (Exception e)
            {
                TempData["Create-Connection"] = e.Message;
                return View("CreateConnection", connection);
            }
        }

        /// <summary>
        /// Connections are looked up by username, which is also the key the failed POST redirects
        /// back with.
        /// </summary>
        public ActionResult EditConnection(string username)
        {
            var connection = _pantheonSyncManagerRepository.GetConnection(username);
            if (connection == null)
            {
                return HttpNotFound();
            }

            return View(connection);
        }

        [HttpPost]
        public ActionResult EditConnection(GetUserConnectionString connection)
        {
            try
            {
                // Same password handling as on create: key and salt are regenerated only for a
                // newly posted password.
                if (connection.Password != null)
                {
                    var passwordData = PasswordEncrypt.Generate(connection.Password);
                    connection.PasswordKey = passwordData.Key;
                    connection.PasswordSalt = passwordData.Salt;
                }

                string errors = _pantheonSyncManagerRepository.UpdateConnection(connection);

                if (!string.IsNullOrWhiteSpace(errors))
                {
                    // Handle the validation errors here
                    TempData["Edit-Connection"] = errors;

                    // Unlike create, a failed edit redirects to the GET action, so the form
                    // reloads the stored record by username; TempData carries the message across
                    // that one redirect.
                    return RedirectToAction("EditConnection", new { username = connection.Username });
                }
                return RedirectToAction("ConnectionSettings");               
                    
            } catch(Exception e)
            {
                TempData["Edit-Connection"] = e.Message;
                return RedirectToAction("EditConnection", new { username = connection.Username });
            }


           
        }

        /// <summary>
        /// A caller can pass text in the query string to be shown under the Disconnect-Device key
        /// on the device list.
        /// </summary>
        public ActionResult ConnectedDevices(string message = "")
        {
            if (!String.IsNullOrEmpty(message))
            {
                TempData["Disconnect-Device"] = message;
            }
            var devices = _pantheonSyncManagerRepository.GetConnectedDevices();
            return View(devices);
        }

        public ActionResult EditConnectedDevice(int deviceId)
        {
            var connectedDevice = _pantheonSyncManagerRepository.GetConnectedDevice(deviceId);
            if (connectedDevice == null)
            {
                return HttpNotFound();
            }

            return View(connectedDevice);
        }

        [HttpPost]
        public ActionResult EditConnectedDevice(tPA_SyncServer device)
        {
            try
            {

                string errors = _pantheonSyncManagerRepository.UpdateConnectedDevice(device);


                if (!string.IsNullOrWhiteSpace(errors))
                {
                    // Handle the validation errors here
                    TempData["Edit-Device"] = errors;

                    // The device's anQId is the key the GET edit action looks it up by.
                    return RedirectToAction("EditConnectedDevice", new { deviceId = device.anQId });
                }
                return RedirectToAction("ConnectedDevices");

            } catch (Exception e)
            {
                TempData["Edit-Device"] = e.Message;
                return RedirectToAction("EditConnectedDevice", new { deviceId = device.anQId });
            }
        }

        [HttpPost]
        public ActionResult DisconnectConnectedDevice(int deviceId, string docType) {

            try
            {

                // Success answers with JSON for a client-side call; on an exception the response
                // is a redirect to the device edit page with the message in
                // TempData["Edit-Device"].
                _pantheonSyncManagerRepository.DisconnectConnectedDevice(deviceId, docType);
                return Json(new { success = true, message = "Device has been disconnected!" });
                
            } catch (Exception e)
            {
                TempData["Edit-Device"] = e.Message;
                return RedirectToAction("EditConnectedDevice", new { deviceId = deviceId });
            }
        }

        public ActionResult SyncParametersHome(int? page)
        {
            var pageSize = 50;
            // A missing page means page 1; for example page 3 with 50 rows per page shows rows 101
            // to 150.
            var pageNumber = (page ?? 1);
            IPagedList<tPA_SyncTableStatus> syncParameters;
            syncParameters = _pantheonSyncManagerRepository.GetSyncParameters().Select(x => x).ToPagedList(pageNumber, pageSize);
            return View(syncParameters);
        }

        public PartialViewResult SyncParameters(int? page, string searchString = "", string deviceId = "")
        {
            // The partial view gets page, search text and device filter back through ViewBag so
            // its paging links can keep them.
            ViewBag.CurrentPage = page;
            ViewBag.searchString = searchString;
            ViewBag.deviceId = deviceId;
            var syncParameters = _pantheonSyncManagerRepository.GetSyncParameters().Select(x => x);
           
            if (!string.IsNullOrWhiteSpace(searchString))
            {

                // Matching is a case-insensitive substring test on four fields, done by
                // lowercasing both sides; for example "12" matches anId 112 or anTableId 1203.
                syncParameters = syncParameters.Where(s => s.anId.ToString().ToLower().Contains(searchString.ToLower())
                                       || s.anTableId.ToString().ToLower().Contains(searchString.ToLower())
                                       || s.acTransferDirection.ToLower().Contains(searchString.ToLower())
                                       || s.TableName.ToLower().Contains(searchString.ToLower()));
            }
            if (!string.IsNullOrWhiteSpace(deviceId))
            {

                // The device filter is also a substring test on the id's text, so "1" keeps
                // devices 1, 10 and 21, not only device 1.
                syncParameters = syncParameters.Where(s => s.anDeviceId.ToString().Contains(deviceId));
            }
            var pageSize = 50;
            var pageNumber = (page ?? 1);
            return PartialView(syncParameters.ToPagedList(pageNumber, pageSize));
        }

        public PartialViewResult EditSyncParameter(int anId, int page, string searchString)
        {
            var syncParameter = _pantheonSyncManagerRepository.GetSyncParameter(anId);
            if (syncParameter == null)
            {
                // An unknown anId renders the SyncParameters partial without a model instead of
                // answering 404.
                return PartialView("SyncParameters");
            }
            // Page and search text are stored on the entity so the posted form carries them back
            // and the list can be reopened where the user left it.
            syncParameter.Page = page;
            syncParameter.SearchString = searchString;

            return PartialView(syncParameter);
        }

        [HttpPost]
        public ActionResult EditSyncParameter(tPA_SyncTableStatus parameter)
        {
            try
            {

                string errors = _pantheonSyncManagerRepository.UpdateSyncParameter(parameter);


                if (!string.IsNullOrWhiteSpace(errors))
                {
                    // Handle the validation errors here
                    TempData["Edit-Parameter"] = errors;

                    return RedirectToAction("EditSyncParameter", new { anId = parameter.anId, page = parameter.Page, searchString = parameter.SearchString });
                }
                // On success the list is reopened on the same page and search, filtered to the
                // edited parameter's own device.
                return RedirectToAction("SyncParameters", new { page = parameter.Page, searchString = parameter.SearchString, deviceId = parameter.anDeviceId});

            }
            catch (Exception e)
            {
                TempData["Edit-Parameter"] = e.Message;
                return RedirectToAction("EditSyncParameter", new { anId = parameter.anId, page = parameter.Page, searchString = parameter.SearchString });
            }
            
        }
        /// <summary>
        /// Shows the same connected-device list as ConnectedDevices through a different view.
        /// </summary>
        public ActionResult Cashiers()
        {
            var devices = _pantheonSyncManagerRepository.GetConnectedDevices();
            return View(devices);
           
        }

        public ActionResult SyncStatus(int? page, int deviceId)
        {
            ViewBag.DeviceId = deviceId;
            var pageSize = 10;
            var pageNumber = (page ?? 1);
            var syncCycle = _pantheonSyncManagerRepository.GetSyncStatuses(deviceId).Select(x => x);
            // Cycles are ordered newest first by adStarted before paging, so page 1 holds the 10
            // most recent for the device.
            IPagedList<tPA_SyncCycle> syncStatuses = syncCycle.OrderByDescending(s => s.adStarted).ToPagedList(pageNumber, pageSize);
            return View(syncStatuses);
           
        }

        /// <summary>
        /// Runs the same query and paging as SyncStatus but returns a partial view, so a page of
        /// cycles can be swapped in without reloading the whole page.
        /// </summary>
        public PartialViewResult SyncStatusChild(int? page, int deviceId)
        {
            ViewBag.CurrentPage = page;
            ViewBag.DeviceId = deviceId;
            var syncCycle = _pantheonSyncManagerRepository.GetSyncStatuses(deviceId).Select(x => x);
            var pageSize = 10;
            var pageNumber = (page ?? 1);
            IPagedList<tPA_SyncCycle> syncStatuses = syncCycle.OrderByDescending(s => s.adStarted).ToPagedList(pageNumber, pageSize);
            return PartialView(syncStatuses);

        }
    }
}
