/*
 * Serves the admin pages for sync schedules, the server schedules under each schedule, and the
 * segment tables assigned to a schedule. Every read and write goes through one schedule
 * repository. GET actions copy repository rows into view models or pass them straight to views.
 * POST actions map the posted model back to an entity and call the repository, which returns an
 * error string that is empty on success. Any error text or exception message goes into TempData
 * and the user is redirected back to the form; on success they go to the list. Server-schedule
 * periods are held as minutes and converted to and from ScheduleType by the two private helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using PagedList;
using PantheonApi.SyncApi.Models;
using PantheonApi.SyncApi.Enumerations;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Data.Repositories.PantheonRepositories;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Contracts.DataContracts.Pantheon;

namespace PantheonApi.SyncApi.Controllers
{   
    /// <summary>
    /// Only users in one of the two listed roles can reach any action here.
    /// </summary>
    [Authorize(Roles = "Telbevia, Administrator")]
    public class SyncSchedulesController : Controller
    {
        /// <summary>
        /// Shared by every action.
        /// </summary>
        private readonly IPantheonSyncScheduleRepository _pantheonSyncScheduleRepository;

        /// <summary>
        /// Lets the caller supply the repository instead of the default one built by the
        /// parameterless constructor.
        /// </summary>
        public SyncSchedulesController(IPantheonSyncScheduleRepository pantheonSyncScheduleRepository)
        {
            _pantheonSyncScheduleRepository = pantheonSyncScheduleRepository;
        }

        /// <summary>
        /// The default MVC controller activator needs a parameterless constructor, so this one
        /// chains to the injecting constructor with a concrete PantheonSyncScheduleRepository.
        /// </summary>
        public SyncSchedulesController() : this(new PantheonSyncScheduleRepository()) { }
        #region Sync Schedules

        public ActionResult Schedules()
        {
            var schedules = _pantheonSyncScheduleRepository.GetSchedules();
            
            return View(schedules);
        }

        public ActionResult CreateSchedule()
        {
            return View();
        }

        [HttpPost]
        public ActionResult CreateSchedule(SegmentSchedule schedule)
        {
            try
            {
                // InsertSchedule reports failure by returning message text; null, empty or
                // whitespace counts as success.
                var errorMessage = _pantheonSyncScheduleRepository.InsertSchedule(schedule);

                if (!String.IsNullOrWhiteSpace(errorMessage))
                {
                    // TempData survives exactly one redirect, so the GET CreateSchedule that
                    // follows can show this message once.
                    TempData["Create-Schedule"] = errorMessage;
                    return RedirectToAction("CreateSchedule");
                }
                else
                {
                    return RedirectToAction("Schedules");
                }
            }
            catch (Exception ex)
            {
                TempData["Create-Schedule"] = ex.Message;
                return RedirectToAction("CreateSchedule");
            }
        }

        public ActionResult EditSchedule(int scheduleId)
        {
            SegmentSchedule schedule = _pantheonSyncScheduleRepository.GetSchedule(scheduleId);
            // An unknown id gives 404 rather than an empty edit form.
            if (schedule == null)
            {
                return HttpNotFound();
            }

            var scheduleVM = new SegmentScheduleVM
            {
                abActive = schedule.abActive,
                abIsDefault = schedule.abIsDefault,
                acDocType = schedule.acDocType,
                acName = schedule.acName,
                anQId = schedule.anQId,
                anSequence = schedule.anSequence,
                anTimePeriod = schedule.anTimePeriod,
                adSyncStartTime = schedule.adSyncStartTime,
                adNextSyncTime = schedule.adNextSyncTime
            };

            return View(scheduleVM);
        }

        [HttpPost]
        public ActionResult EditSchedule(SegmentScheduleVM scheduleVM)
        {
            // The entity is rebuilt from posted fields only; anQId is the key that tells
            // UpdateSchedule which row to change.
            var schedule = new SegmentSchedule
            {
                abActive = scheduleVM.abActive,
                abIsDefault = scheduleVM.abIsDefault,
                acDocType = scheduleVM.acDocType,
                acName = scheduleVM.acName,
                anQId = scheduleVM.anQId,
                anSequence = scheduleVM.anSequence,
                anTimePeriod = scheduleVM.anTimePeriod,
                adSyncStartTime = scheduleVM.adSyncStartTime,
                adNextSyncTime = scheduleVM.adNextSyncTime
            };

            try
            {
                var errorMessage = _pantheonSyncScheduleRepository.UpdateSchedule(schedule);
                if (!String.IsNullOrWhiteSpace(errorMessage))
                {
                    TempData["Edit-Schedule"] = errorMessage;
                    // Redirecting with anQId reloads the form from the repository, so the stored
                    // values are shown with the message, not the values just posted.
                    return RedirectToAction("EditSchedule", new { scheduleId = schedule.anQId });
                }
                else
                {
                    return RedirectToAction("Schedules");
                }
            }
            catch (Exception ex)
            {
                TempData["Edit-Schedule"] = ex.Message;
                return RedirectToAction("EditSchedule", new { scheduleId = schedule.anQId });
            }
        }

        #endregion

        #region Server Schedules

        public ActionResult ServerSchedules(int? page, int scheduleId)
        {
            ViewBag.CurrentPage = page;
            ViewBag.ScheduleId = scheduleId;
            // Select is deferred; the projection runs when ToPagedList enumerates the sequence
            // below.
            var serverSchedules = _pantheonSyncScheduleRepository.GetServerSchedules(scheduleId)
                .Select(x =>
                {
                    return new ServerScheduleItemVM
                    {
                        acDocType = x.acDocType,
                        anQId = x.anQId,
                        anScheduleId = x.anScheduleId,
                        adSyncStartTime = x.adSyncStartTime,
                        adNextSyncTime = x.adNextSyncTime,
                        anTimePeriod = x.anTimePeriod
                    };
                });


            int pageSize = 10;
            // A missing page means page 1; with pageSize 10, page 2 holds items 11 to 20 in anQId
            // order.
            int pageNumber = (page ?? 1);
            var serverSchedulesPaged = serverSchedules.OrderBy(s => s.anQId).ToPagedList(pageNumber, pageSize);

            // ScheduleType is filled after paging, so only the items on the current page are
            // converted; the change sticks because ToPagedList has already materialized these
            // view-model instances.
            foreach (ServerScheduleItemVM serverSchedule in serverSchedulesPaged)
            {
                serverSchedule.ScheduleType = GetScheduleTypeByMinutes(serverSchedule.anTimePeriod);
            }


            return PartialView(serverSchedulesPaged);
        }

        public ActionResult CreateServerSchedule(int scheduleId)
        {
            ViewBag.ScheduleId = scheduleId;
            return View();
        }

        [HttpPost]
        public ActionResult CreateServerSchedule(ServerScheduleItemVM scheduleItemVM)
        {
            // The period saved depends on the chosen type: Hourly stores 60 and Daily 1440
            // whatever was typed, while Manual keeps the typed anTimePeriod.
            var timePeriod = GetMinutesByScheduleType(scheduleItemVM.ScheduleType, scheduleItemVM.anTimePeriod);

            var serverSchedule = new tPA_SyncServerSchedule
            {
                acDocType = scheduleItemVM.acDocType,
                adNextSyncTime = scheduleItemVM.adNextSyncTime,
                adSyncStartTime = scheduleItemVM.adSyncStartTime,
                anQId = scheduleItemVM.anQId,
                anTimePeriod = timePeriod,
                anScheduleId = scheduleItemVM.anScheduleId
            };


            try
            {
                var result = _pantheonSyncScheduleRepository.InsertServerSchedule(serverSchedule);
                if(!String.IsNullOrWhiteSpace(result))
                {
                    TempData["Create-ServerSchedule"] = result;
                    // Reopens the create form for the same parent schedule, which the GET action
                    // puts in ViewBag.ScheduleId.
                    return RedirectToAction("CreateServerSchedule", new { scheduleId = serverSchedule.anScheduleId });
                }
                else
                {
                    // ServerSchedules returns a partial view, so success lands on the bare list
                    // fragment for that schedule.
                    return RedirectToAction("ServerSchedules", new { scheduleId = serverSchedule.anScheduleId });
                }
            }
            catch (Exception ex)
            {
                TempData["Create-ServerSchedule"] = ex.Message;
                return RedirectToAction("CreateServerSchedule", new { scheduleId = serverSchedule.anScheduleId });
            }
            
        }


        public ActionResult EditServerSchedule(int id)
        {
            tPA_SyncServerSchedule schedule = _pantheonSyncScheduleRepository.GetServerSchedule(id);
            if (schedule == null)
            {
                return HttpNotFound();
            }

            // Recovers the type from stored minutes: 60 gives Hourly, 1440 Daily, and any other
            // value such as 45 gives Manual.
            var scheduleType = GetScheduleTypeByMinutes(schedule.anTimePeriod);

            var scheduleVM = new ServerScheduleItemVM
            {
                acDocType = schedule.acDocType,
                adNextSyncTime = schedule.adNextSyncTime,
                adSyncStartTime = schedule.adSyncStartTime,
                anQId = schedule.anQId,
                anTimePeriod = schedule.anTimePeriod,
                anScheduleId = schedule.anScheduleId,
                ScheduleType = scheduleType
            };

            return View(scheduleVM);
        }


        [HttpPost]
        public ActionResult EditServerSchedule(ServerScheduleItemVM scheduleItem)
        {
            var timePeriod = GetMinutesByScheduleType(scheduleItem.ScheduleType, scheduleItem.anTimePeriod);

            var serverSchedule = new tPA_SyncServerSchedule
            {
                acDocType = scheduleItem.acDocType,
                adNextSyncTime = scheduleItem.adNextSyncTime,
                adSyncStartTime = scheduleItem.adSyncStartTime,
                anQId = scheduleItem.anQId,
                anTimePeriod = timePeriod,
                anScheduleId = scheduleItem.anScheduleId,
            };

            try
            {
                var result = _pantheonSyncScheduleRepository.UpdateServerSchedule(serverSchedule);
                if (!String.IsNullOrWhiteSpace(result))
                {
                    TempData["Edit-ServerSchedule"] = result;
                    // The GET edit action takes the server schedule's own id, so anQId is passed
                    // here, not anScheduleId.
                    return RedirectToAction("EditServerSchedule", new{ id = serverSchedule.anQId });
                }
                else
                {
                    return RedirectToAction("ServerSchedules", new { scheduleId = serverSchedule.anScheduleId });
                }
            }
            catch (Exception ex)
            {
                TempData["Edit-ServerSchedule"] = ex.Message;
                return RedirectToAction("EditServerSchedule", new { id = serverSchedule.anQId });
            }
        }


        public ActionResult DeleteServerSchedule(int? id)
        {
            // A request without an id gets 400, while an id with no matching row gets 404 below.
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            tPA_SyncServerSchedule serverSchedule = _pantheonSyncScheduleRepository.GetServerSchedule(id.Value);
            if (serverSchedule == null)
            {
                return HttpNotFound();
            }
            return PartialView(serverSchedule);
        }


        /// <summary>
        /// ActionName lets this POST share the DeleteServerSchedule URL even though its C# name and
        /// parameters differ from the GET.
        /// </summary>
        [HttpPost, ActionName("DeleteServerSchedule")]
        public ActionResult DeleteServerScheduleConfirmed(int id, int scheduleId)
        {
            try
            {
                // The repository call returns nothing that is checked; only an exception leads to
                // the catch path.
                _pantheonSyncScheduleRepository.DeleteServerSchedule(id);

                // Success and failure text share one TempData key, so the list view shows
                // whichever was set.
                TempData["ServerSchedule-Deleted"] = "Record deleted";

                return RedirectToAction("ServerSchedules", new { scheduleId = scheduleId});
            }
            catch (Exception ex)
            {
                TempData["ServerSchedule-Deleted"] = ex.Message;
                return RedirectToAction("ServerSchedules", new { scheduleId = scheduleId });
            }
        }

        #endregion

        #region Segment Tables

        public ActionResult SegmentTables(int? page, int scheduleId)
        {
            // Unlike SegmentTablesChild, this full-page action does not put the current page in
            // ViewBag.
            ViewBag.ScheduleId = scheduleId;

            int pageSize = 10;
            int pageNumber = (page ?? 1);

            // The same sequence feeds both the default-table filter below and the paged result.
            var segmentTables = _pantheonSyncScheduleRepository.GetSegmentTables(scheduleId)
                .Select(x =>
                {
                    return x;
                });


            var allTables = _pantheonSyncScheduleRepository.GetDefaultTables();
            var defaultTables = new List<TableSyncConfiguration>();

            // Keeps the default tables whose TableId is not yet assigned to this schedule; if
            // defaults are 1 to 5 and the schedule has 3 and 5, defaultTables ends up holding 1, 2
            // and 4.
            foreach (var item in allTables)
            {
                // Any runs once per default table over the deferred sequence, so the segment-table
                // query may be enumerated that many times.
                if (!segmentTables.Any(s => s.anTableId == item.TableId))
                {
                    defaultTables.Add(item);
                }
            }

            // The view reads this list to offer the tables that can still be added.
            ViewData["defaultTables"] = defaultTables;

            var segmentTablesPaged = segmentTables.OrderBy(s => s.anTableId).ToPagedList(pageNumber, pageSize);

            return View(segmentTablesPaged);
        }

        /// <summary>
        /// Repeats the SegmentTables work but returns a partial view, and is the target of the
        /// redirect after a segment table is deleted.
        /// </summary>
        public PartialViewResult SegmentTablesChild(int? page, int scheduleId)
        {
            ViewBag.CurrentPage = page;
            ViewBag.ScheduleId = scheduleId;

            var segmentTables = _pantheonSyncScheduleRepository.GetSegmentTables(scheduleId)
                .Select(x =>
                {
                    return x;
                });


            var allTables = _pantheonSyncScheduleRepository.GetDefaultTables();
            var defaultTables = new List<TableSyncConfiguration>();

            foreach (var item in allTables)
            {
                if (!segmentTables.Any(s => s.anTableId == item.TableId))
                {
                    defaultTables.Add(item);
                }
            }

            ViewData["defaultTables"] = defaultTables;


            int pageSize = 10;
            int pageNumber = (page ?? 1);
            var segmentTablesPaged = segmentTables.OrderBy(s => s.anTableId).ToPagedList(pageNumber, pageSize);

            return PartialView(segmentTablesPaged);
        }


        public ActionResult DeleteSegmentTable(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            tPA_SyncSegmentTable segmentTable = _pantheonSyncScheduleRepository.GetSegmentTable(id.Value);
            if (segmentTable == null)
            {
                return HttpNotFound();
            }
            return PartialView(segmentTable);
        }


        [HttpPost, ActionName("DeleteSegmentTable")]
        public ActionResult DeleteSegmentTableConfirmed(int id, int scheduleId)
        {
            try
            {
                _pantheonSyncScheduleRepository.DeleteSegmentTable(id);

                TempData["SegmentTable-Deleted"] = "Record deleted";

                // The user is sent to the partial child list, not the full SegmentTables page.
                return RedirectToAction("SegmentTablesChild", new { scheduleId = scheduleId });
            }
            catch (Exception ex)
            {
                TempData["SegmentTable-Deleted"] = ex.Message;
                return RedirectToAction("SegmentTablesChild", new { scheduleId = scheduleId });
            }

        }
        
        /// <summary>
        /// Returns void, so the response body is empty; the outcome is seen only through TempData
        /// on the next request.
        /// </summary>
        [HttpPost]
        public void AddAvailableTables(int[] selectedTables, int? scheduleId)
        {
            // A null or empty array or a missing scheduleId does nothing and sets no message.
            if(selectedTables != null && selectedTables.Count() > 0 && scheduleId != null)
            {
                try
                {
                    // Maps each selected table id to the one scheduleId; a repeated table id makes
                    // Add throw ArgumentException, which the catch below turns into the error
                    // message.
                    var segmentDictionary = new Dictionary<int, int>();

                    foreach (var table in selectedTables)
                    {
                        segmentDictionary.Add(table, scheduleId.Value);
                    }

                    var result = _pantheonSyncScheduleRepository.InsertSegmentTable(segmentDictionary);

                    if (!String.IsNullOrWhiteSpace(result))
                    {
                        TempData["SegmentTable-Inserted"] = result;
                    }
                    else
                    {
                        // Success uses its own key, separate from the error key above, so a view
                        // can style the two apart.
                        TempData["SegmentTable-InsertedSuccess"] = "Successfully added.";
                    }
                }
                catch (Exception ex)
                {
                    TempData["SegmentTable-Inserted"] = ex.Message;
                }
            }
        }

        #endregion


        #region Utilities

        /// <summary>
        /// Turns a type into the minutes to store; Manual and any unlisted value fall through to
        /// the caller's own period.
        /// </summary>
        private int GetMinutesByScheduleType(ScheduleType type, int timePeriod)
        {
            switch (type)
            {
                case ScheduleType.Hourly:
                    // TotalMinutes is 60.0 here and 1440.0 for a day, so the casts give whole
                    // minutes.
                    return (int)TimeSpan.FromHours(1).TotalMinutes;
                case ScheduleType.Daily:
                    return (int)TimeSpan.FromDays(1).TotalMinutes;
                case ScheduleType.Manual:               
                default:
                    return timePeriod;
            }
        }

        /// <summary>
        /// Inverse of GetMinutesByScheduleType, so a Manual period typed as exactly 60 or 1440 is
        /// read back as Hourly or Daily.
        /// </summary>
        private ScheduleType GetScheduleTypeByMinutes(int timePeriod)
        {
            switch (timePeriod)
            {
                case 60:
                    return ScheduleType.Hourly;
                case 1440:
                    return ScheduleType.Daily;
                default:
                    return ScheduleType.Manual;
            }
        }

        #endregion        
    }
}
