using System;
using System.Collections.Generic;
using System.Linq;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts.RC;
using Xunit;

namespace PantheonApi.Tests
{
    public class SubjectsAndStockTests
    {
        private const string Url = "api/b170000/r0/";

        private static ApiTestServer WithSubjectsAndStock()
        {
            var server = new ApiTestServer();
            server.Databases.Execute("Pantheon", @"
                INSERT INTO tHE_SetCountry (acCountry, acISOCode) VALUES ('Slovenija', 'SI'), ('Hrvatska', 'HR');
                INSERT INTO tHE_SetSubj (anQId, acSubject, acName2, acCountry, acCode, acVatCodePrefix, acBuyer, acWarehouse, acPost, adTimeChg) VALUES
                    (1, 'S1', 'Kupac d.o.o.', 'Slovenija', '123', 'SI', 'T', 'F', 'SI-1000', '2026-01-01 10:00:00'),
                    (2, 'S2', NULL, 'Hrvatska', '', NULL, 'F', 'F', '', '2026-01-02 10:00:00'),
                    (3, 'W1', 'Skladište', 'Slovenija', NULL, NULL, 'F', 'T', '', '2026-02-10 10:00:00');
                INSERT INTO tHE_Stock (anQId, acWarehouse, acIdent, anStock, adTimeChg) VALUES
                    (1, 'W1', 'A', 5, '2026-01-01 10:00:00'), (2, 'W1', 'B', 7.5, '2026-02-01 10:00:00'), (3, 'W2', 'A', 1, '2026-02-02 10:00:00')");
            return server;
        }

        private static tHE_SetSubj_DestinationContract Subject(string code, string name, string country, int referredId = 21, int pantheonId = 0) => new tHE_SetSubj_DestinationContract
        {
            ReferredId = referredId, PantheonId = pantheonId, code = code, acName = name, countryISOCode = country, zip_code = "10 000",
            is_active = "Y", acBuyer = "Y", system_version_uts = new DateTime(2026, 3, 1, 12, 0, 0)
        };

        [Fact]
        public void Subjects_Get_PagesTheSubjectsChangedInTheWindowWithTheirCountryCode()
        {
            using (var server = WithSubjectsAndStock())
            {
                var window = new { server.DataLink, From = new DateTime(2026, 1, 2), To = new DateTime(2026, 3, 1), Skip = 0, Take = 1 };
                var s2 = server.Post<tRA_SubjectsWithDeletes_DestinationContract>(Url + "Subjects/Get", window).Subjects.Single();
                Assert.Equal(("S2", "S2", "HR", "N", null), (s2.code, s2.acName, s2.countryISOCode, s2.is_vat, s2.oib));
                var w1 = server.Post<tRA_SubjectsWithDeletes_DestinationContract>(Url + "Subjects/Get", new { window.DataLink, window.From, window.To, Skip = 1, Take = 1 }).Subjects.Single();
                Assert.Equal(("W1", "Skladište", "SI", "Y", "N"), (w1.code, w1.acName, w1.countryISOCode, w1.acWarehouse, w1.acBuyer));
            }
        }

        [Fact]
        public void Subjects_GetByCodes_GetByIds_GetMapByCodes_FindTheAskedSubjects()
        {
            using (var server = WithSubjectsAndStock())
            {
                var s1 = server.Post<List<tRA_SetSubj_DestinationContract>>(Url + "Subjects/GetByCodes", new { server.DataLink, Codes = new[] { "S1", "X" } }).Single();
                Assert.Equal((1, "SI123", "SI", "Y", "SI-1000"), (s1.anQId, s1.oib, s1.oib_prefix, s1.is_vat, s1.zip_code));
                Assert.Equal(new[] { "S2", "W1" }, server.Post<List<tRA_SetSubj_DestinationContract>>(Url + "Subjects/GetByIds", new { server.DataLink, Ids = new[] { 2, 3 } }).Select(s => s.code).OrderBy(c => c));
                Assert.Equal(3, server.Post<List<RowIdCodeData>>(Url + "Subjects/GetMapByCodes", new { server.DataLink, Codes = new[] { "W1" } }).Single().Id);
            }
        }

        [Fact]
        public void Subjects_GetPrimaryKeyChanges_GivesRenamesAndDeletesInTheWindowAndDropsRenamesOfDeletedRows()
        {
            using (var server = WithSubjectsAndStock())
            {
                server.Databases.Execute("Pantheon", @"
                    INSERT INTO tPA_PrimaryKeyStringChanges (anQId, TableName, OldKey, NewKey, Created) VALUES
                        (2, 'tHE_SetSubj', 'S0 ', 'S2', '2026-02-01 10:00:00'), (4, 'tHE_SetSubj', 'D', 'E', '2026-02-01 11:00:00'), (1, 'tHE_SetPayMet', 'A', 'B', '2026-02-01 10:00:00');
                    INSERT INTO tPA_PrimaryKeyStringDeletes (anQId, TableName, PrimaryKey, Created) VALUES (4, 'tHE_SetSubj', 'E', '2026-02-02 10:00:00')");

                var changes = server.Post<PrimaryKeyStringChangesData>(Url + "Subjects/GetPrimaryKeyChanges", new { server.DataLink, From = new DateTime(2026, 1, 15), To = new DateTime(2026, 3, 1) });

                var renamed = Assert.Single(changes.ChangedKeys);
                Assert.Equal((2, "S0", "S2"), (renamed.anQId, renamed.OldKey, renamed.NewKey));
                Assert.Equal(new[] { 4 }, changes.DeletedAnQIds);
                Assert.Equal(new[] { "E" }, changes.DeletedStringPrimaryKeys);
            }
        }

        [Fact]
        public void Subjects_Transfer_InsertsNewUpdatesChangedByPantheonIdAndReportsSubjectsWithoutNameOrCode()
        {
            using (var server = WithSubjectsAndStock())
            {
                var response = server.Post<DataTransferResponse>(Url + "Subjects/Transfer", new
                {
                    server.DataLink,
                    SubjectsToInsert = new[] { Subject("N1", "Novi kupac", "HR"), Subject("", "No code", "HR", 22), Subject("N2", " ", "HR", 23) },
                    SubjectsToUpdate = new[] { Subject("S2", "Kupac 2", "SI", 24, pantheonId: 2), Subject("", "", "SI", 25, pantheonId: 1) },
                });

                var inserted = Assert.Single(response.InsertedRowIdCodes);
                Assert.Equal(("N1", 4L), (inserted.Code, (long)server.Databases.Execute("Pantheon", "SELECT anQId FROM tHE_SetSubj WHERE acSubject = 'N1'")));
                Assert.Equal(new[] { 22, 23, 25 }, response.Errors.Keys.OrderBy(k => k));
                Assert.Contains("code is not set.", response.Errors[22].ErrorMessages);
                Assert.Contains("acName is not set.", response.Errors[23].ErrorMessages);
                Assert.Equal("Novi kupac|Hrvatska|HR-10000|T|T|F", server.Databases.Execute("Pantheon", "SELECT acName2 || '|' || acCountry || '|' || acPost || '|' || acActive || '|' || acBuyer || '|' || acSupplier FROM tHE_SetSubj WHERE acSubject = 'N1'"));
                Assert.Equal("Kupac 2|Slovenija|SI-10000", server.Databases.Execute("Pantheon", "SELECT acName2 || '|' || acCountry || '|' || acPost FROM tHE_SetSubj WHERE anQId = 2"));
                Assert.Equal("Kupac d.o.o.", server.Databases.Execute("Pantheon", "SELECT acName2 FROM tHE_SetSubj WHERE anQId = 1"));

                // S1 is there already: the batch fails whole, N3 before it is not left behind
                var failed = server.Post<DataTransferResponse>(Url + "Subjects/Transfer", new { server.DataLink, SubjectsToInsert = new[] { Subject("N3", "Treći", "HR"), Subject("S1", "Dupli", "SI", 26) }, SubjectsToUpdate = new object[0] });
                Assert.Contains(0, failed.Errors.Keys);
                Assert.Equal(0L, server.Databases.Execute("Pantheon", "SELECT count(*) FROM tHE_SetSubj WHERE acSubject = 'N3'"));
            }
        }

        [Fact]
        public void Subjects_Transfer_TakesTheCountryOfTheIsoCodeOrElseTheEmptyCountry()
        {
            using (var server = WithSubjectsAndStock())
            {
                server.Post<DataTransferResponse>(Url + "Subjects/Transfer", new
                {
                    server.DataLink,
                    SubjectsToInsert = new[] { Subject("N1", "Kupac SI", "SI"), Subject("N2", "Kupac AT", "AT", 22) },
                    SubjectsToUpdate = new[] { Subject("S2", "Kupac 2", "DE", 23, pantheonId: 2) },
                });

                Assert.Equal("N1:Slovenija,N2:,S2:", server.Databases.Execute("Pantheon", "SELECT GROUP_CONCAT(acSubject || ':' || acCountry) FROM (SELECT * FROM tHE_SetSubj WHERE acSubject IN ('N1', 'N2', 'S2') ORDER BY acSubject)"));
            }
        }

        [Fact]
        public void Stock_Get_PagesTheStockChangedInTheWindow()
        {
            using (var server = WithSubjectsAndStock())
            {
                var stock = server.Post<List<tRA_Stock_DestinationContract>>(Url + "Stock/Get", new { server.DataLink, From = new DateTime(2026, 1, 15), To = new DateTime(2026, 3, 1), Skip = 0, Take = 1 }).Single();
                Assert.Equal(("W1", "B", 7.5m), (stock.tHE_Stock_acWarehouse, stock.tHE_Stock_acIdent, stock.quantity));
                Assert.Equal(3, server.Post<List<tRA_Stock_DestinationContract>>(Url + "Stock/Get", new { server.DataLink }).Count);
            }
        }
    }
}
