using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using PagedList;
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.SyncApi.Controllers;
using PantheonApi.SyncApi.Enumerations;
using PantheonApi.SyncApi.Models;
using PantheonApi.SyncApi.ViewModels;
using Xunit;

namespace PantheonApi.Tests
{
    // J33 and J34: the manager pages' actions with the tree's repositories on databases made from db/.
    public class SyncSchedulesAndPartialSyncTests
    {
        private static readonly DateTime Start = new DateTime(2026, 1, 1, 8, 0, 0);

        private static T Model<T>(ActionResult result) => (T)((ViewResultBase)result).Model;

        [Fact]
        public void Schedules_CreateTheDefaultOneForEveryDeviceAndEditIt()
        {
            using (var db = new TestDatabases())
            {
                db.Execute("Pantheon", "INSERT INTO tPA_SyncServer (acDatabaseName, acDocType) VALUES ('A', '3000'), ('B', '3010')");
                var controller = new SyncSchedulesController();
                Assert.Equal("Schedules", ((RedirectToRouteResult)controller.CreateSchedule(new SegmentSchedule { acName = "Day", abIsDefault = true, adSyncStartTime = Start, adNextSyncTime = Start, anTimePeriod = 60 })).RouteValues["action"]);
                var id = Model<List<tPA_SyncSchedule>>(controller.Schedules()).Single().anQId;

                var edit = Model<SegmentScheduleVM>(controller.EditSchedule(id));
                edit.acName = "Night";
                edit.abActive = true;
                controller.EditSchedule(edit);

                var schedule = Model<List<tPA_SyncSchedule>>(controller.Schedules()).Single();
                Assert.Equal(new object[] { "Night", true, true }, new object[] { schedule.acName, schedule.abActive, schedule.abIsDefault });
                var serverSchedules = Model<IPagedList<ServerScheduleItemVM>>(controller.ServerSchedules(null, id));
                Assert.Equal(new[] { "3000", "3010" }, serverSchedules.Select(s => s.acDocType));
                Assert.IsType<HttpNotFoundResult>(controller.EditSchedule(99));
            }
        }

        [Fact]
        public void ServerSchedules_TypeSetsOrKeepsTheMinutesAndIsReadBackFromThem_EditAndDelete()
        {
            using (new TestDatabases())
            {
                var controller = new SyncSchedulesController();
                foreach (var type in new[] { ScheduleType.Hourly, ScheduleType.Daily, ScheduleType.Manual })
                    controller.CreateServerSchedule(new ServerScheduleItemVM { anScheduleId = 1, acDocType = type.ToString(), ScheduleType = type, anTimePeriod = 15, adSyncStartTime = Start });

                var items = Model<IPagedList<ServerScheduleItemVM>>(controller.ServerSchedules(null, 1)).ToList();
                Assert.Equal(new[] { 60, 1440, 15 }, items.Select(s => s.anTimePeriod));
                Assert.Equal(new[] { ScheduleType.Hourly, ScheduleType.Daily, ScheduleType.Manual }, items.Select(s => s.ScheduleType).ToArray());

                var manual = Model<ServerScheduleItemVM>(controller.EditServerSchedule(items[2].anQId));
                manual.ScheduleType = ScheduleType.Daily;
                controller.EditServerSchedule(manual);
                controller.DeleteServerScheduleConfirmed(items[0].anQId, 1);

                items = Model<IPagedList<ServerScheduleItemVM>>(controller.ServerSchedules(null, 1)).ToList();
                Assert.Equal(new[] { ScheduleType.Daily, ScheduleType.Daily }, items.Select(s => s.ScheduleType).ToArray());
                Assert.Equal("Record deleted", controller.TempData["ServerSchedule-Deleted"]);
            }
        }

        [Fact]
        public void SegmentTables_AddAvailableTablesAndRemoveOne()
        {
            using (var db = new TestDatabases())
            {
                db.Execute("Pantheon", "INSERT INTO tPA_SyncTable (acTableName) VALUES ('tHE_SetItem'), ('tHE_SetSubj'), ('tHE_Move')");
                var controller = new SyncSchedulesController();
                controller.AddAvailableTables(new[] { 1, 3 }, 1);

                var page = controller.SegmentTables(null, 1);
                Assert.Equal(new[] { "tHE_SetItem", "tHE_Move" }, Model<IPagedList<tPA_SyncSegmentTable>>(page).Select(t => t.acTableName));
                Assert.Equal(new[] { "tHE_SetSubj" }, ((List<TableSyncConfiguration>)((ViewResult)page).ViewData["defaultTables"]).Select(t => t.TableName));

                controller.DeleteSegmentTableConfirmed(Model<tPA_SyncSegmentTable>(controller.DeleteSegmentTable(1)).anQId, 1);
                Assert.Equal(new[] { "tHE_Move" }, Model<IPagedList<tPA_SyncSegmentTable>>(controller.SegmentTablesChild(null, 1)).Select(t => t.acTableName));
            }
        }

        [Fact]
        public void PartialSync_AddsAndDeletesColumnValueAndReferencedTableFilters()
        {
            using (var db = new TestDatabases())
            {
                db.Execute("Pantheon", "INSERT INTO tPA_SyncTable (acTableName) VALUES ('tPA_SetDocType'); INSERT INTO tPA_SyncServer (acDatabaseName, acDocType) VALUES ('A', '3000'); INSERT INTO tPA_SetDocType (acDocType) VALUES ('3000'), ('')");
                var controller = new PartialSyncController();
                Assert.Equal("tPA_SetDocType", Model<IEnumerable<TableSyncConfiguration>>(controller.Index()).Single().TableName);

                var model = Model<SyncTableFiltersViewModel>(controller.Edit("tPA_SetDocType"));
                Assert.Contains("acIssuer", model.ColumnValueModel.ColumnNamesList);
                Assert.Contains("acSubject", Model<SyncTableFiltersViewModel>(controller.Edit("tHE_SetSubj")).ColumnValueModel.ColumnNamesList);
                Assert.Equal(new[] { "3000" }, model.ColumnValueModel.DocumentTypesList);
                var column = model.ColumnValueModel;
                column.acSourceColumnName = "acType"; column.acValue = "P"; column.acType = "String"; column.anDeviceId = 1; column.abActive = true;
                controller.AddSyncFilterColumnValue(column);
                var reference = model.ReferenceTableModel;
                reference.acSourceColumnName = "acDocType"; reference.acReferencedTableName = "tPA_SyncServer"; reference.acReferencedColumnName = "acDocType";
                controller.AddSyncFilterReferencedTable(reference);

                model = Model<SyncTableFiltersViewModel>(controller.Edit("tPA_SetDocType"));
                var filter = model.SyncFilterColumnValueData.Single();
                Assert.Equal(new object[] { "acType", "P", "string", "", true }, new object[] { filter.acSourceColumnName, filter.acValue, filter.acType, filter.acDocType, filter.abActive });
                Assert.Equal("P", Model<ColumnValueViewModel>(controller.EditColumnValue(filter.anQId, "tPA_SetDocType")).acValue);
                Assert.Equal("tPA_SyncServer", model.SyncFilterReferencedTableData.Single().acReferencedTableName);

                Assert.Contains("success = True", ((JsonResult)controller.DeleteSyncFilterColumnValue(filter.anQId, "tPA_SetDocType")).Data.ToString());
                controller.DeleteSyncFilterReferencedTable(model.SyncFilterReferencedTableData.Single().anQId, "tPA_SetDocType");
                model = Model<SyncTableFiltersViewModel>(controller.Edit("tPA_SetDocType"));
                Assert.Empty(model.SyncFilterColumnValueData);
                Assert.Empty(model.SyncFilterReferencedTableData);
            }
        }
    }
}
