using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonSync.Common.Enumerations;
using Xunit;

namespace PantheonApi.Tests
{
    // The device API (api/pa/..., api/AdHoc, api/PantheonUser, api/DocTypeTable, api/SubjectContacts) through WebApiConfig and its
    // dependency resolver: data in the Pantheon db named by the API user's acDataLink, sync configuration in the central db.
    public class DeviceApiTests
    {
        private static readonly object SubjectKey = new { PrimaryKeyType = "Char", Definition = new { acSubject = new { ColumnName = "acSubject", SqlDbType = "VarChar", Length = 30, TypeName = "System.String" } } };

        private static ApiTestServer WithSubjects()
        {
            var server = new ApiTestServer();
            server.Databases.Execute("Pantheon", @"INSERT INTO tHE_SetSubj (anQId, acSubject, acName2, adTimeChg) VALUES
                (1, 'A', 'Alpha', '2026-01-01 10:00:00'), (2, 'B', 'Beta', '2026-01-02 10:00:00'), (3, 'C', 'Gamma', '2026-01-03 10:00:00')");
            return server;
        }

        private static string[] Subjects(ApiTestServer server) =>
            server.Post<DataSet>("api/pa/Data/GetTable", new { TableName = "tHE_SetSubj" }).Tables[0].Rows.Cast<DataRow>().Select(r => $"{r["anQId"]}:{r["acSubject"]}:{r["acName2"]}").ToArray();

        private static PantheonProcessingResponse Write(ApiTestServer server, string action, object request) => server.Post<PantheonProcessingResponse>("api/pa/Data/" + action, request);

        private static T Get<T>(ApiTestServer server, string url) => server.Client.GetAsync(url).Result.Content.ReadAsAsync<T>().Result;

        private static object Rows(params object[] rows) => new { tHE_SetSubj = rows };

        [Fact]
        public void Reads_GiveRowsByChangeWindowKeysAnQIdsAndTheKeyValuesOfAWindow()
        {
            using (var server = WithSubjects())
            {
                var page = server.Post<DataSet>("api/pa/Data/Get", new { TableName = "tHE_SetSubj", SelectColumnNames = new[] { "anQId", "acSubject" }, OrderByColumnName = "acSubject",
                    VersionColumnName = "adTimeChg", From = new DateTime(2026, 1, 1, 10, 0, 0), To = new DateTime(2026, 1, 3, 10, 0, 0), Skip = 1, Take = 5 }).Tables["tHE_SetSubj"];
                Assert.Equal(new object[] { 3L, "C" }, page.Rows.Cast<DataRow>().Single().ItemArray);

                var table = server.Post<DataSet>("api/pa/Data/GetTable", new { TableName = "tHE_SetSubj", SelectColumnNames = new[] { "acAddress", "acPost" } }).Tables[0];
                Assert.Equal(3, table.Rows.Count);
                Assert.False(table.Columns.Contains("acAddress") || table.Columns.Contains("acPost"));

                var byKeys = server.Post<DataSet>("api/pa/Data/GetByPrimaryKeys", new { TableName = "tHE_SetSubj", SelectColumnNames = new[] { "acName2" },
                    PrimaryKeyValues = new[] { new { PrimaryKeyType = "Char", Values = new { acSubject = "A" } }, new { PrimaryKeyType = "Char", Values = new { acSubject = "C" } } } }).Tables[0];
                Assert.Equal(new[] { "Alpha", "Gamma" }, byKeys.Rows.Cast<DataRow>().Select(r => r["acName2"]).OrderBy(n => n));
                Assert.Equal("B", server.Post<DataSet>("api/pa/Data/GetByAnQIds", new { TableName = "tHE_SetSubj", AnQIds = new[] { 2 } }).Tables[0].Rows[0]["acSubject"]);

                var keys = server.Post<DataSet>("api/pa/Data/GetPrimaryKeyValues", new { TableName = "tHE_SetSubj", IdentityColumnName = "anQId", DateCompareColumnName = "adTimeChg",
                    From = new DateTime(2026, 1, 1, 10, 0, 0), To = new DateTime(2026, 1, 2, 10, 0, 0), PrimaryKeyDefinition = SubjectKey }).Tables[0];
                Assert.Equal(new object[] { 2L, "B" }, keys.Rows.Cast<DataRow>().Single().ItemArray);
            }
        }

        [Fact]
        public void Writes_InsertUpdateRekeyDeleteAndPostRowsInTheApiUsersPantheonDb()
        {
            using (var server = WithSubjects())
            {
                Assert.Equal(1, Write(server, "Insert", new { TableName = "tHE_SetSubj", Data = Rows(new { anQId = 9, acSubject = "D", acName2 = "Delta" }) }).NumberOfRowsAffected);
                Assert.Equal(1, Write(server, "InsertAdHoc", new { TableName = "tHE_SetSubj", Data = Rows(new { anQId = 9, acSubject = "E", acName2 = "Eps" }) }).NumberOfRowsAffected);
                Assert.Equal(1, Write(server, "Update", new { TableName = "tHE_SetSubj", PrimaryKeyDefinition = SubjectKey, Data = Rows(new { acSubject = "A", acName2 = "Alpha 2" }) }).NumberOfRowsAffected);
                Assert.Equal(1, Write(server, "UpdateByAnqid", new { TableName = "tHE_SetSubj", PrimaryKeyDefinition = SubjectKey, Data = Rows(new { anQId = 2, acSubject = "B1", acName2 = "Beta 2" }) }).NumberOfRowsAffected);
                Assert.Equal(1, Write(server, "UpdatePrimaryKeys", new { TableName = "tHE_SetSubj", PrimaryKeyDefinition = SubjectKey, Data = Rows(new { acSubject = "A", acSubject_new = "A1" }) }).NumberOfRowsAffected);
                Assert.Equal(1, Write(server, "UpdatePrimaryKeysByAnqid", new { TableName = "tHE_SetSubj", PrimaryKeyDefinition = SubjectKey, Data = Rows(new { anQId = 3, acSubject_new = "C1" }) }).NumberOfRowsAffected);
                Assert.Equal(1, Write(server, "Delete", new { TableName = "tHE_SetSubj", PrimaryKeyValues = new[] { new { PrimaryKeyType = "Char", Values = new { acSubject = "B1" } } } }).NumberOfRowsAffected);
                Assert.Equal(new[] { "1:A1:Alpha 2", "3:C1:Gamma", "4:D:Delta", "9:E:Eps" }, Subjects(server));

                Assert.Equal(2, Write(server, "PostDocumentKey", new { TableNames = "tHE_Move, tHE_MoveItem",
                    DataSet = new { header = new[] { new { acKey = "2630000000001", acDocType = "3000" } }, items = new[] { new { acKey = "2630000000001", anNo = 1 } } } }).NumberOfRowsAffected);
                Assert.Equal(1L, server.Databases.Execute("Pantheon", "SELECT COUNT(*) FROM tHE_Move m JOIN tHE_MoveItem i ON i.acKey = m.acKey WHERE m.acDocType = '3000'"));
            }
        }

        [Fact]
        public void Insert_ADuplicateKeyComesBackAsAnErrorAndWritesNoRowOfTheBatch()
        {
            using (var server = WithSubjects())
            {
                var response = Write(server, "Insert", new { TableName = "tHE_SetSubj", Data = Rows(new { acSubject = "F", acName2 = "Phi" }, new { acSubject = "A", acName2 = "Again" }) });
                Assert.True(response.HasError);
                Assert.Contains("UNIQUE constraint failed: tHE_SetSubj.acSubject", response.Errors.Single());
                Assert.Equal(3, Subjects(server).Length);
            }
        }

        [Fact]
        public void KeyChangeJournals_GiveTheRekeyedAndDeletedRowsOfATableInTheWindow()
        {
            using (var server = WithSubjects())
            {
                Write(server, "UpdatePrimaryKeys", new { TableName = "tHE_SetSubj", PrimaryKeyDefinition = SubjectKey, Data = Rows(new { acSubject = "A", acSubject_new = "A1" }) });
                Write(server, "Delete", new { TableName = "tHE_SetSubj", PrimaryKeyValues = new[] { new { PrimaryKeyType = "Char", Values = new { acSubject = "B" } } } });
                server.Databases.Execute("Pantheon", "INSERT INTO tPA_PrimaryKeyIntChanges (anQId, TableName, OldKey, NewKey, Created) VALUES (5, 'tHE_SetItem', 10, 11, '2026-01-05 10:00:00')");

                var window = new { TableName = "tHE_SetSubj", From = DateTime.Now.AddMinutes(-5), To = DateTime.Now.AddMinutes(5) };
                var change = server.Post<List<PrimaryKeyStringChanges>>("api/pa/Data/GetStringPrimaryKeyChanges", window).Single();
                Assert.Equal(new object[] { 1, "A", "A1" }, new object[] { change.anQId, change.OldKey, change.NewKey });
                Assert.Equal("B", server.Post<List<PrimaryKeyStringDeletes>>("api/pa/Data/GetStringPrimaryKeyDeletes", window).Single().PrimaryKey);
                Assert.Equal(11, server.Post<List<PrimaryKeyIntChanges>>("api/pa/Data/GetIntPrimaryKeyChanges",
                    new { TableName = "tHE_SetItem", From = new DateTime(2026, 1, 5), To = new DateTime(2026, 1, 6) }).Single().NewKey);
            }
        }

        [Fact]
        public async Task DeviceControllers_RefuseAWrongOrMissingApiUser()
        {
            using (var server = new ApiTestServer())
            {
                foreach (var credentials in new[] { "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("rc:wrong")), null })
                {
                    HttpContext.Current.Request.Headers["Authorization"] = credentials;
                    server.Client.DefaultRequestHeaders.Authorization = credentials == null ? null : AuthenticationHeaderValue.Parse(credentials);
                    Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client.GetAsync("api/SubjectContacts")).StatusCode);
                    Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client.PostAsJsonAsync("api/pa/Data/GetTable", new { TableName = "tHE_SetSubj" })).StatusCode);
                }
            }
        }

        [Fact]
        public void AdHocAndDocTypeTable_GiveTheAdHocTransfersAndTheRowOfADocumentType()
        {
            using (var server = new ApiTestServer())
            {
                server.Databases.Execute("Pantheon", @"INSERT INTO tPA_SyncAdHoc (acDocType, acTableName, acWhere, abActive) VALUES ('3000', 'tHE_Move', 'acDocType = ''3000''', 1), ('3100', 'tHE_Move', '', 1);
                    INSERT INTO tPA_SetDocType (acDocType, acIssuer) VALUES ('3000', 'SHOP'), ('3100', 'STORE')");
                Assert.Equal("acDocType = '3000'", server.Post<DataTable>("api/AdHoc", new { acDocType = "3000" }).Rows.Cast<DataRow>().Single()["acWhere"]);
                Assert.Equal("SHOP", Get<DataTable>(server, "api/DocTypeTable?docType=3000").Rows.Cast<DataRow>().Single()["acIssuer"]);
            }
        }

        [Fact]
        public void PantheonUserAndSubjectContacts_GiveTheLoginsAndContactsOfThePantheonDb()
        {
            using (var server = new ApiTestServer())
            {
                server.Databases.Execute("Pantheon", @"INSERT INTO sql_logins (name, default_database_name, type, acLoginScript) VALUES ('cashier', 'Pantheon', 'S', 'CREATE LOGIN cashier');
                    INSERT INTO tHE_SetSubjContact (acSubject, acName, acPhone) VALUES ('A', 'Ana', '01 234')");
                var login = Get<List<PantheonUser>>(server, "api/PantheonUser").Single();
                Assert.Equal(new[] { "cashier", "Pantheon", "CREATE LOGIN cashier" }, new[] { login.Name, login.default_database_name, login.acLoginScript });
                Assert.Equal("Ana", Get<DataTable>(server, "api/SubjectContacts").Rows[0]["acName"]);
            }
        }

        [Fact]
        public void SynchronizationConfiguration_AnswersAnErrorForAnUnknownKeyColumnType()
        {
            using (var server = new ApiTestServer())
            {
                server.Databases.Execute("Pantheon", @"
                    INSERT INTO tPA_SyncTable (anId, acTableName, acPrimaryKey, acTimeColumnName) VALUES
                        (1, 'tHE_SetSubj', '[{""column"":""acSubject"",""type"":""NVARCHAR"",""length"":""30""}]', 'adTimeChg');
                    INSERT INTO tPA_SyncTableStatus (anDeviceId, anTableId, abIsSyncEnabled, acTransferDirection) VALUES (7, 1, 1, '');
                    INSERT INTO tPA_SyncSegmentTable (anTableId, anScheduleId) VALUES (1, 5)");

                foreach (var url in new[] { "api/pa/SynchronizationConfiguration/Get", "api/GetSegmentTablesConfiguration" })
                {
                    var response = server.Post<TablesSyncConfiguration>(url, new { DeviceId = 7, ScheduleId = 5 });
                    Assert.Null(response.TablesConfiguration);
                    Assert.Equal("Unknown Database type string: NVARCHAR", response.Errors["TablesSyncConfiguration"].Single());
                }
            }
        }

        [Fact]
        public void SynchronizationConfiguration_GivesADevicesTablesSegmentTablesAndActiveFiltersFromTheCentralDb()
        {
            using (var server = new ApiTestServer())
            {
                server.Databases.Execute("Pantheon", @"
                    INSERT INTO tPA_SyncTable (anId, acTableName, acPrimaryKey, acTimeColumnName) VALUES
                        (1, 'tHE_SetSubj', '[{""column"":""acSubject"",""type"":""VARCHAR"",""length"":""30""}]', 'adTimeChg'),
                        (2, 'tHE_SetItem', '[{""column"":""acIdent"",""type"":""CHAR"",""length"":""16""},{""column"":""anNo"",""type"":""INT"",""length"":""0""}]', 'adTimeChg');
                    INSERT INTO tPA_SyncTableStatus (anDeviceId, anTableId, abIsSyncEnabled, acTransferDirection) VALUES (7, 1, 1, 'CentralToLocal'), (7, 2, 0, ''), (8, 1, 1, '');
                    INSERT INTO tPA_SyncSegmentTable (anTableId, anScheduleId) VALUES (2, 5);
                    INSERT INTO tPA_SyncFilterColumnValue (acSourceTableName, acSourceColumnName, acValue, acType, anDeviceId, abActive) VALUES
                        ('tHE_Move', 'anValue', '100', 'number', 7, 1), ('tHE_Move', 'acDocType', '3000', 'string', 7, 0), ('tHE_Move', 'acDocType', '3100', 'string', 8, 1);
                    INSERT INTO tPA_SyncFilterReferencedTable (acSourceTableName, acSourceColumnName, acReferencedTableName, acReferencedColumnName, abActive) VALUES
                        ('tHE_MoveItem', 'acKey', 'tHE_Move', 'acKey', 1)");

                var tables = server.Post<TablesSyncConfiguration>("api/pa/SynchronizationConfiguration/Get", new { DeviceId = 7 }).TablesConfiguration;
                Assert.Equal(new[] { "tHE_SetSubj", "tHE_SetItem" }, tables.Select(t => t.TableName));
                Assert.Equal(new[] { SyncDirection.CentralToLocal, SyncDirection.Push }, tables.Select(t => t.SyncDirection).ToArray());
                Assert.Equal(new[] { PrimaryKeyType.Char, PrimaryKeyType.CharInt }, tables.Select(t => t.PrimaryKeyDefinition.PrimaryKeyType).ToArray());
                Assert.Equal("tHE_SetItem", server.Post<TablesSyncConfiguration>("api/GetSegmentTablesConfiguration", new { DeviceId = 7, ScheduleId = 5 }).TablesConfiguration.Single().TableName);

                var filters = server.Post<TableFilters>("api/pa/SynchronizationConfiguration/GetFilters", new { DeviceId = 7 });
                Assert.Equal("100", filters.ColumnValueFilters.Single().Value.ToString());
                Assert.Equal("tHE_Move", filters.ReferencedTableFilters.Single().ReferencedTableName);
            }
        }
    }
}
