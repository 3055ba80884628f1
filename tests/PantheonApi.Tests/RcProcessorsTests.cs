using System.Linq;
using PantheonApi.Managers.RC.Processors;
using Xunit;

namespace PantheonApi.Tests
{
    // Each processor's process(...) against the program's Web API behind a loopback listener (RcSyncSite).
    public class RcProcessorsTests
    {
        [Fact]
        public void PaymentMethodProcessor_MapsByCode_InsertsPantheonRowsInRc_AndRcRowsInPantheon()
        {
            using (var site = new RcSyncSite())
            {
                site.Rows("Pantheon", @"INSERT INTO tHE_SetPayMet (anQId, acPayMethod, acName, acFiscalGroup, adTimeChg) VALUES
                    (1, 'G', 'Cash', 'G', '2026-01-10 10:00:00'), (2, 'K', 'Card', 'K', '2026-01-12 10:00:00')");
                site.Rows("RC", @"INSERT INTO tRA_SetPayMet (site_id, payment_method, name, code, pantheon_code, version_uts, system_version_uts) VALUES
                    (1, 'G', 'Gotovina', 'G', 'G', '2026-01-20 10:00:00', '2026-01-20 10:00:00'), (1, 'C', 'Cheque', 'C', 'C', '2026-01-15 10:00:00', '2026-01-15 10:00:00')");

                var affected = new PaymentMethodProcessor(site.Master, site.Client, site.Mapping, 100)
                    .process(RcSyncSite.MasterSiteId, RcSyncSite.LocalSiteId, RcSyncSite.LastSync, RcSyncSite.Now, site.LastSyncStatus, ApiTestServer.PantheonConnectionString, RcSyncSite.Rc).Result;

                Assert.Equal(1, affected);
                Assert.Equal("Card", site.Rows("RC", "SELECT name FROM tRA_SetPayMet WHERE code = 'K'"));
                Assert.Equal("Gotovina", site.Rows("Pantheon", "SELECT acName FROM tHE_SetPayMet WHERE anQId = 1"));
                Assert.Equal("Cheque", site.Rows("Pantheon", "SELECT acName FROM tHE_SetPayMet WHERE acPayMethod = 'C'"));
                Assert.Equal("G=1,K=2,C=3", site.Rows("RC", @"SELECT group_concat(p.code || '=' || m.pantheon_id) FROM tRA_SyncDataMapping m
                    JOIN tRA_SetPayMet p ON p.payment_type_id = m.local_id WHERE m.table_name = 'tRA_SetPayMet' "));
            }
        }
    }
}
