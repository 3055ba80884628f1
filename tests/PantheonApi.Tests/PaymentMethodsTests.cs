using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts.RC;
using Xunit;

namespace PantheonApi.Tests
{
    public class PaymentMethodsTests
    {
        private const string Url = "api/b170000/r0/PaymentMethods/";

        private static ApiTestServer WithPaymentMethods()
        {
            var server = new ApiTestServer();
            server.Databases.Execute("Pantheon", @"INSERT INTO tHE_SetPayMet (anQId, acPayMethod, acName, acFiscalGroup, adTimeChg) VALUES
                (1, 'G', 'Cash', 'G', '2026-01-01 10:00:00'), (2, 'K', 'Card', 'K', '2026-01-02 10:00:00'), (3, 'C', 'Cheque', 'C', '2026-01-03 10:00:00')");
            return server;
        }

        [Fact]
        public void Get_PagesThePaymentMethodsByCode()
        {
            using (var server = WithPaymentMethods())
            {
                var first = server.Post<tRA_PaymentMethodsWithDeletes_DestinationContract>(Url + "Get", new { server.DataLink, Skip = 0, Take = 2 });
                Assert.Equal(new[] { "C", "G" }, first.PaymentMethods.Select(pm => pm.code));
                Assert.Equal("Cheque", first.PaymentMethods.First().name);
                var second = server.Post<tRA_PaymentMethodsWithDeletes_DestinationContract>(Url + "Get", new { server.DataLink, Skip = 2, Take = 2 });
                Assert.Equal(new[] { "K" }, second.PaymentMethods.Select(pm => pm.code));
                var window = server.Post<tRA_PaymentMethodsWithDeletes_DestinationContract>(Url + "Get", new { server.DataLink, From = new DateTime(2026, 1, 2), To = new DateTime(2026, 1, 2, 12, 0, 0) });
                Assert.Equal(new[] { "K" }, window.PaymentMethods.Select(pm => pm.code));
            }
        }

        [Fact]
        public void GetByCodes_GetByIds_GetMapByCodes_FindTheAskedPaymentMethods()
        {
            using (var server = WithPaymentMethods())
            {
                Assert.Equal(new[] { 1, 2 }, server.Post<List<tRA_SetPayMet_DestinationContract>>(Url + "GetByCodes", new { server.DataLink, Codes = new[] { "G", "K", "X" } }).Select(pm => pm.anQId).OrderBy(id => id));
                Assert.Equal("Cheque", server.Post<List<tRA_SetPayMet_DestinationContract>>(Url + "GetByIds", new { server.DataLink, Ids = new[] { 3 } }).Single().name);
                Assert.Equal(2, server.Post<List<RowIdCodeData>>(Url + "GetMapByCodes", new { server.DataLink, Codes = new[] { "K" } }).Single().Id);
            }
        }

        [Fact]
        public void GetPrimaryKeyChanges_GivesRenamedCodesAndDeletedIdsInTheWindowAndDropsRenamesOfDeletedRows()
        {
            using (var server = WithPaymentMethods())
            {
                server.Databases.Execute("Pantheon", @"
                    INSERT INTO tPA_PrimaryKeyStringChanges (anQId, TableName, OldKey, NewKey, Created) VALUES
                        (2, 'tHE_SetPayMet', 'KK ', 'K', '2026-02-01 10:00:00'), (4, 'tHE_SetPayMet', 'D', 'E', '2026-02-01 11:00:00'),
                        (1, 'tHE_SetPayMet', 'GG', 'G', '2025-01-01 10:00:00'), (1, 'tHE_SetSubj', 'A', 'B', '2026-02-01 10:00:00');
                    INSERT INTO tPA_PrimaryKeyStringDeletes (anQId, TableName, PrimaryKey, Created) VALUES
                        (4, 'tHE_SetPayMet', 'E', '2026-02-02 10:00:00'), (5, 'tHE_SetPayMet', 'F', '2025-01-01 10:00:00')");

                var changes = server.Post<PrimaryKeyStringChangesData>(Url + "GetPrimaryKeyChanges",
                    new { server.DataLink, From = new DateTime(2026, 1, 15), To = new DateTime(2026, 3, 1) });

                var renamed = Assert.Single(changes.ChangedKeys);
                Assert.Equal((2, "KK", "K"), (renamed.anQId, renamed.OldKey, renamed.NewKey));
                Assert.Equal(new[] { 4 }, changes.DeletedAnQIds);
            }
        }

        [Fact]
        public void Transfer_InsertsNewCodesUpdatesExistingOnesEvenWhenSentAsNewAndReportsInvalidRows()
        {
            using (var server = WithPaymentMethods())
            {
                var time = new DateTime(2026, 3, 1, 12, 0, 0);
                var response = server.Post<DataTransferResponse>(Url + "Transfer", new
                {
                    server.DataLink,
                    PaymentMethodsToInsert = new[]
                    {
                        new tHE_SetPayMet_DestinationContract { ReferredId = 11, code = "V", name = "Voucher", payment_method = "O", system_version_uts = time },
                        new tHE_SetPayMet_DestinationContract { ReferredId = 12, code = "T", name = "Transfer", payment_method = "T", system_version_uts = time },
                        new tHE_SetPayMet_DestinationContract { ReferredId = 13, code = "", name = "No code", system_version_uts = time },
                        new tHE_SetPayMet_DestinationContract { ReferredId = 15, code = "G", name = "Cash EUR", payment_method = "G", system_version_uts = time },
                    },
                    PaymentMethodsToUpdate = new[] { new tHE_SetPayMet_DestinationContract { ReferredId = 14, PantheonId = 2, code = "K", name = "Credit card", payment_method = "K", system_version_uts = time } },
                });

                Assert.Equal(new[] { "T", "V" }, response.InsertedRowIdCodes.Select(row => row.Code).OrderBy(code => code));
                Assert.Equal(new[] { 13 }, response.Errors.Keys);
                Assert.Contains("code is not set.", response.Errors[13].ErrorMessages);
                Assert.Equal(5L, server.Databases.Execute("Pantheon", "SELECT COUNT(*) FROM tHE_SetPayMet"));
                Assert.Equal("Credit card", server.Databases.Execute("Pantheon", "SELECT acName FROM tHE_SetPayMet WHERE acPayMethod = 'K'"));
                Assert.Equal("Cash EUR", server.Databases.Execute("Pantheon", "SELECT acName FROM tHE_SetPayMet WHERE acPayMethod = 'G'"));
                Assert.Equal("Voucher", server.Databases.Execute("Pantheon", "SELECT acName FROM tHE_SetPayMet WHERE acPayMethod = 'V'"));
            }
        }

        [Fact]
        public void PaymentMethods_AreRefusedWithoutCredentials()
        {
            using (var server = WithPaymentMethods())
            {
                server.Client.DefaultRequestHeaders.Authorization = null;
                Assert.Equal(HttpStatusCode.Unauthorized, server.Client.PostAsJsonAsync(Url + "Get", new { server.DataLink }).Result.StatusCode);
            }
        }
    }
}
