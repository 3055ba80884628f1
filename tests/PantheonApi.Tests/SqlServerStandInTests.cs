using System;
using System.Collections.Generic;
using System.Linq;
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories;
using PantheonApi.Data.Repositories.RcRepositories;
using Xunit;

namespace PantheonApi.Tests
{
    // The T-SQL that the tree's repositories send, run on the SQLite stand-in.
    public class SqlServerStandInTests
    {
        private const string Rc = "Data Source=localhost;Initial Catalog=RC;User ID=sa;Password=sa";
        private const string Pantheon = "Data Source=localhost;Initial Catalog=Pantheon;User ID=sa;Password=sa";

        [Fact]
        public void DefaultScheduleBatch_AddsAServerScheduleForEachDeviceOnlyWhenDefault()
        {
            using (var db = new TestDatabases())
            {
                db.Execute("Pantheon", "INSERT INTO tPA_SyncServer (acDatabaseName, acDocType) VALUES ('A', '3000'), ('B', '3010')");
                var repository = new PantheonSyncScheduleRepository();
                var start = new DateTime(2026, 1, 1, 8, 0, 0);

                Assert.Equal("", repository.InsertSchedule(new SegmentSchedule { acName = "Plain", abIsDefault = false, adSyncStartTime = start, anTimePeriod = 60 }));
                Assert.Equal("", repository.InsertSchedule(new SegmentSchedule { acName = "Default", abIsDefault = true, adSyncStartTime = start, adNextSyncTime = start, anTimePeriod = 60 }));

                var schedules = repository.GetSchedules();
                Assert.Empty(repository.GetServerSchedules(schedules.Single(s => s.acName == "Plain").anQId));
                var serverSchedules = repository.GetServerSchedules(schedules.Single(s => s.acName == "Default").anQId);
                Assert.Equal(new[] { "3000", "3010" }, serverSchedules.Select(s => s.acDocType).OrderBy(d => d));
            }
        }

        [Fact]
        public void SkipTakePaging_ReturnsTheRequestedPageInOrder()
        {
            using (var db = new TestDatabases())
            {
                for (var i = 1; i <= 5; i++)
                    db.Execute("RC", $"INSERT INTO tRA_SetSubj (site_id, code, name, acWarehouse, system_version_uts) VALUES (1, 'S{i}', 'Subject {i}', 'N', '2026-01-0{i} 10:00:00')");

                var page = new RcSubjectRepository(Rc).GetSubjectsAsync(1, new DateTime(2026, 1, 1), new DateTime(2026, 2, 1), 1, 2).Result;

                Assert.Equal(new[] { "S2", "S3" }, page.Select(s => s.code));
            }
        }

        [Fact]
        public void InsertWithScopeIdentity_ReturnsTheNewKeysAndADuplicateIsCaughtAsSqlException()
        {
            using (new TestDatabases())
            {
                var repository = new PantheonPaymentMethodRepository(Pantheon);
                var cash = new tHE_SetPayMet_Db { acPayMethod = "G", acName = "Cash", adTimeChg = DateTime.Now };
                var card = new tHE_SetPayMet_Db { acPayMethod = "K", acName = "Card", adTimeChg = DateTime.Now };

                var inserted = repository.ProcessPaymentMethodsAsync(new List<tHE_SetPayMet_Db> { cash, card }, new List<tHE_SetPayMet_Db>()).Result;
                Assert.Equal(new[] { 1, 2 }, inserted.Select(r => r.Id));

                // The unique key refuses the code again; the repository catches the SqlException and answers null.
                Assert.Null(repository.ProcessPaymentMethodsAsync(new List<tHE_SetPayMet_Db> { cash }, new List<tHE_SetPayMet_Db>()).Result);
            }
        }
    }
}
