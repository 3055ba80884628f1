using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Mvc;
using PagedList;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.SyncApi.Controllers;
using Xunit;

namespace PantheonApi.Tests
{
    public class SyncManagerTests
    {
        private static T Model<T>(ActionResult result) => (T)Assert.IsAssignableFrom<ViewResultBase>(result).Model;

        [Fact]
        public void Connections_AreCreatedListedAndEditedAndTheirUserPassesTheApiFilter()
        {
            using (var databases = new TestDatabases())
            {
                var connection = new GetUserConnectionString { Username = "rc", Password = "Api#1", DataSource = "127.0.0.1", InitialCatalog = "Pantheon", UserId = "sa" };
                Assert.Equal("ConnectionSettings", Assert.IsType<RedirectToRouteResult>(new SyncManagerController().CreateConnection(connection)).RouteValues["action"]);
                Assert.Equal("Pantheon", Model<List<GetUserConnectionString>>(new SyncManagerController().ConnectionSettings()).Single().InitialCatalog);

                var edited = Model<GetUserConnectionString>(new SyncManagerController().EditConnection("rc"));
                edited.InitialCatalog = "Pantheon2";
                edited.Password = null;
                Assert.IsType<RedirectToRouteResult>(new SyncManagerController().EditConnection(edited));

                Assert.Equal("Data Source=127.0.0.1;Initial Catalog=Pantheon2;Persist Security Info=False;User ID=sa;Password=Api#1",
                    databases.Execute("Pantheon", "SELECT acDataLink FROM tPA_SyncUsers WHERE acUserName = 'rc'"));
                Assert.Null(AccountTests.Authorize("rc:Api#1"));
                Assert.Equal(HttpStatusCode.Unauthorized, AccountTests.Authorize("rc:wrong").StatusCode);
            }
        }

        [Fact]
        public void CreateConnection_ShowsTheErrorOfADuplicateOrEmptyUserName()
        {
            using (new TestDatabases())
            {
                new SyncManagerController().CreateConnection(new GetUserConnectionString { Username = "rc", Password = "Api#1" });
                foreach (var username in new[] { "rc", null })
                {
                    var controller = new SyncManagerController();
                    Assert.Equal("CreateConnection", Assert.IsType<ViewResult>(controller.CreateConnection(new GetUserConnectionString { Username = username, Password = "x" })).ViewName);
                    Assert.Contains("constraint failed", (string)controller.TempData["Create-Connection"]);
                }
            }
        }

        [Fact]
        public void ConnectedDevices_AreListedEditedAndDisconnected()
        {
            using (var databases = new TestDatabases())
            {
                databases.Execute("Pantheon", "INSERT INTO tPA_SyncServer (anQId, acDatabaseName, acDocType) VALUES (1, 'Shop1', '3000'), (2, 'Shop2', '3100');" +
                    "INSERT INTO tPA_SyncServerSchedule (anScheduleId, acDocType, anTimePeriod) VALUES (1, '3000', 60), (1, '3100', 60)");
                Assert.Equal(2, Model<List<tPA_SyncServer>>(new SyncManagerController().ConnectedDevices()).Count);
                Assert.Equal(2, Model<List<tPA_SyncServer>>(new SyncManagerController().Cashiers()).Count);

                var device = Model<tPA_SyncServer>(new SyncManagerController().EditConnectedDevice(1));
                device.acDatabaseName = "Shop1b";
                Assert.Equal("ConnectedDevices", Assert.IsType<RedirectToRouteResult>(new SyncManagerController().EditConnectedDevice(device)).RouteValues["action"]);
                Assert.Equal("Shop1b", databases.Execute("Pantheon", "SELECT acDatabaseName FROM tPA_SyncServer WHERE anQId = 1"));

                Assert.IsType<JsonResult>(new SyncManagerController().DisconnectConnectedDevice(1, "3000"));
                Assert.Equal(2L, databases.Execute("Pantheon", "SELECT (SELECT COUNT(*) FROM tPA_SyncServer WHERE anQId = 2) + (SELECT COUNT(*) FROM tPA_SyncServerSchedule WHERE acDocType = '3100')"));
                Assert.Equal(0L, databases.Execute("Pantheon", "SELECT (SELECT COUNT(*) FROM tPA_SyncServer WHERE anQId = 1) + (SELECT COUNT(*) FROM tPA_SyncServerSchedule WHERE acDocType = '3000')"));
            }
        }

        [Fact]
        public void SyncParameters_ArePagedSearchedAndEdited()
        {
            using (var databases = new TestDatabases())
            {
                databases.Execute("Pantheon", "INSERT INTO tPA_SyncTable (anId, acTableName) VALUES (1, 'tHE_SetItem'), (2, 'tHE_SetSubj');" +
                    "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 60) " +
                    "INSERT INTO tPA_SyncTableStatus (anDeviceId, anTableId, abIsSyncEnabled, acTransferDirection) SELECT i, 1 + i % 2, 1, 'both' FROM n");
                var home = Model<IPagedList<tPA_SyncTableStatus>>(new SyncManagerController().SyncParametersHome(2));
                Assert.Equal(new { PageCount = 2, Count = 10 }, new { home.PageCount, Count = home.Count() });
                Assert.Equal(30, Model<IPagedList<tPA_SyncTableStatus>>(new SyncManagerController().SyncParameters(1, "setsubj")).Count());

                var parameter = Model<tPA_SyncTableStatus>(new SyncManagerController().EditSyncParameter(7, 1, ""));
                parameter.abIsSyncEnabled = false;
                parameter.acTransferDirection = "up";
                var redirect = Assert.IsType<RedirectToRouteResult>(new SyncManagerController().EditSyncParameter(parameter));
                Assert.Equal(new object[] { "SyncParameters", 7 }, new[] { redirect.RouteValues["action"], redirect.RouteValues["deviceId"] });
                Assert.Equal("0up", databases.Execute("Pantheon", "SELECT abIsSyncEnabled || acTransferDirection FROM tPA_SyncTableStatus WHERE anId = 7"));
            }
        }

        [Fact]
        public void SyncStatus_PagesADevicesCyclesNewestFirst()
        {
            using (var databases = new TestDatabases())
            {
                databases.Execute("Pantheon", "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 12) " +
                    "INSERT INTO tPA_SyncCycle (acId, anDeviceId, adStarted, acStatus) SELECT 'c' || i, 1, datetime('2026-01-01', '+' || i || ' hours'), 'OK' FROM n;" +
                    "INSERT INTO tPA_SyncCycle (acId, anDeviceId, adStarted) VALUES ('other', 2, '2026-02-01 00:00:00')");
                Assert.Equal(new[] { "c2", "c1" }, Model<IPagedList<tPA_SyncCycle>>(new SyncManagerController().SyncStatus(2, 1)).Select(c => c.acId));
                Assert.Equal("c12", Model<IPagedList<tPA_SyncCycle>>(new SyncManagerController().SyncStatusChild(1, 1)).First().acId);
            }
        }
    }
}
