using System;
using PantheonApi.Contracts.DataContracts.Pantheon;
using Xunit;

namespace PantheonApi.Tests
{
    public class InvoicesAndCashRegistersTests
    {
        private const string Url = "api/b170000/r0/";

        private static readonly DateTime Time = new DateTime(2026, 3, 1, 12, 0, 0);

        // Invoice doc type 3000 (issued from MP1 to the walk-in customer KUPAC), closing doc type 3900, and the subject ACME sold to wholesale.
        private static ApiTestServer WithDocTypes()
        {
            var server = new ApiTestServer();
            server.Databases.Execute("Pantheon", @"
                INSERT INTO tPA_SetDocType (acDocType, acIssuer, acReceiver, acDept, acType, acPayOrdCurr) VALUES
                    ('3000', 'MP1', 'KUPAC', 'MP1', 'I', 'EUR'), ('3900', NULL, NULL, 'MP1', 'C', 'EUR');
                INSERT INTO tHE_SetSubj (acSubject, acWayOfSale) VALUES ('ACME', 'V')");
            return server;
        }

        // Two loaves of bread at 5 with tax, paid 10 in cash.
        private static Rc_tRA_Move Invoice(int id, string invoiceRef, string docType = "3000", string subject = null) => new Rc_tRA_Move
        {
            InvoiceId = id, InvoiceRef = invoiceRef, AcDocType = docType, PantheonSubjectCode = subject, InvoiceUts = Time, VersionUts = Time,
            TotalAmount = 8, TotalTax = 2, TotalAmountWithTax = 10, ZkiCode = "zki" + id, JirCode = "jir" + id,
            Items = new[] { new Rc_tRA_MoveItem { PantheonProductCode = "1001", ProductName = "Bread", Quantity = 2, PantheonMeasurementUnitCode = "KOM",
                Price = 4, PriceWithTax = 5, OriginalPriceWithTax = 5, PantheonTaxCode = "25", TotalTaxFactor = 0.25f } },
            Payments = new[] { new Rc_tRA_MoveCash { PantheonPaymentTypeCode = "G", Amount = 10 } }
        };

        private static DataTransferResponse Transfer(ApiTestServer server, params Rc_tRA_Move[] invoices) =>
            server.Post<DataTransferResponse>(Url + "Invoices/Transfer", new { server.DataLink, Invoices = invoices });

        private static string Rows(ApiTestServer server, string sql) => Convert.ToString(server.Databases.Execute("Pantheon", sql));

        [Fact]
        public void Invoices_Transfer_WritesNewInvoicesWithTheirItemsPaymentsAndFiscalisation()
        {
            using (var server = WithDocTypes())
            {
                Assert.False(Transfer(server, Invoice(1, "PP1-1-1"), Invoice(2, "2/PP1/1", subject: "ACME")).HasAnyErrors);

                Assert.Equal("2630000000001 KUPAC K 10 EUR 1|2630000000002 ACME V 10 EUR 1", Rows(server,
                    "SELECT group_concat(acKey || ' ' || acReceiver || ' ' || acWayOfSale || ' ' || anForPay || ' ' || acCurrency || ' ' || anClerk, '|') FROM (SELECT * FROM tHE_Move ORDER BY acKey)"));
                Assert.Equal("2 20.0 4.0", Rows(server, "SELECT count(*) || ' ' || TOTAL(anPVForPay) || ' ' || TOTAL(anQty) FROM tHE_MoveItem WHERE acIdent = '1001' AND acUM = 'KOM'"));
                Assert.Equal("2 20.0", Rows(server, "SELECT count(*) || ' ' || TOTAL(anAmount) FROM tHE_MoveCash WHERE acPayMethod = 'G'"));
                Assert.Equal("2630000000001 PP1 1 1 jir1|2630000000002 PP1 1 2 jir2", Rows(server,
                    "SELECT group_concat(acKey || ' ' || acWorkPlace || ' ' || anFiscalDevice || ' ' || anFiscalNumber || ' ' || acJIR, '|') FROM (SELECT * FROM tHE_MoveFiscalisation ORDER BY acKey)"));
            }
        }

        [Fact]
        public void Invoices_Transfer_SkipsAnInvoiceAlreadyPresent_AndAnswersErrorsForNoRefAndAnUnknownDocType()
        {
            using (var server = WithDocTypes())
            {
                Transfer(server, Invoice(1, "PP1-1-1"));
                var response = Transfer(server, Invoice(1, "PP1-1-1"), Invoice(2, null), Invoice(3, "PP1-1-3", "9999"));

                Assert.Equal(new[] { 2, 3 }, response.Errors.Keys);
                Assert.Contains("Invoice ref is not set.", response.Errors[2].ErrorMessages);
                Assert.Contains("Unknown issuer for doc type: 9999", response.Errors[3].ErrorMessages);
                Assert.Equal("1 1 1 1", Rows(server, "SELECT (SELECT count(*) FROM tHE_Move) || ' ' || (SELECT count(*) FROM tHE_MoveItem) || ' ' || (SELECT count(*) FROM tHE_MoveCash) || ' ' || (SELECT count(*) FROM tHE_MoveFiscalisation)"));
            }
        }

        [Fact]
        public void Invoices_Transfer_LinksACancelledInvoiceToTheInvoiceThatCancelsIt_WhetherAlreadyPresentOrNew()
        {
            using (var server = WithDocTypes())
            {
                Transfer(server, Invoice(1, "PP1-1-1"));
                var cancelled = Invoice(1, "PP1-1-1");
                var cancelledNew = Invoice(2, "PP1-1-2");
                (cancelled.IsCancelled, cancelled.CancelledByInvoiceId, cancelled.CancelledByInvoice) = (true, 3, Invoice(3, "PP1-1-3"));
                (cancelledNew.IsCancelled, cancelledNew.CancelledByInvoiceId, cancelledNew.CancelledByInvoice) = (true, 4, Invoice(4, "PP1-1-4"));

                Assert.False(Transfer(server, cancelled, cancelledNew, Invoice(4, "PP1-1-4")).HasAnyErrors);
                Transfer(server, cancelled);

                Assert.Equal("4", Rows(server, "SELECT count(*) FROM tHE_Move"));
                Assert.Equal("2630000000001>2630000000003 MS|2630000000002>2630000000004 MS", Rows(server,
                    "SELECT group_concat(acKey || '>' || acLnkKey || ' ' || acType, '|') FROM (SELECT * FROM tHE_LinkMoveMove ORDER BY acKey)"));
            }
        }

        [Fact]
        public void CashRegisters_Transfer_WritesAClosingWithItsPaymentsAndLinksItsInvoices()
        {
            using (var server = WithDocTypes())
            {
                Transfer(server, Invoice(1, "PP1-1-1"), Invoice(2, "PP1-1-2"));
                var closing = new Rc_tRA_CashReg
                {
                    JournalId = 7, JournalNum = 5, AcDocType = "3900", EndUts = Time, TotalRevenue = 20,
                    Items = new[] { new Rc_tRA_CashRegItem { PaymentTypeCode = "G", TotalAmount = 20 } },
                    Invoices = new[] { new Rc_tRA_CashRegInvoice { InvoiceRef = "PP1-1-1", InvoiceUts = Time, AcDocType = "3000" }, new Rc_tRA_CashRegInvoice { InvoiceRef = "PP1-1-2", InvoiceUts = Time, AcDocType = "3000" } }
                };

                Assert.False(server.Post<DataTransferResponse>(Url + "CashRegisters/Transfer", new { server.DataLink, CashRegisters = new[] { closing } }).HasAnyErrors);
                server.Post<DataTransferResponse>(Url + "CashRegisters/Transfer", new { server.DataLink, CashRegisters = new[] { closing } });

                Assert.Equal("2639000000007 2639000000005 MP1 1 20 EUR P", Rows(server, "SELECT group_concat(acKey || ' ' || acDoc1 || ' ' || acDept || ' ' || anClerk || ' ' || anValue || ' ' || acCurrency || ' ' || acStatus) FROM tHE_CashReg"));
                Assert.Equal("1 G 20", Rows(server, "SELECT group_concat(anNo || ' ' || acPayMethod || ' ' || anAmount) FROM tHE_CashRegItem WHERE acKey = '2639000000007'"));
                Assert.Equal("2630000000001,2630000000002", Rows(server, "SELECT group_concat(acKey) FROM (SELECT acKey FROM tHE_LinkMoveCashReg WHERE acLnkKey = '2639000000007' ORDER BY acKey)"));
            }
        }
    }
}
