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
    
        [Fact]
        public void SubjectProcessor_MapsByCode_InsertsPantheonSubjectsInRc_AndRcSubjectsInPantheon()
        {
            using (var site = new RcSyncSite())
            {
                site.Rows("Pantheon", @"INSERT INTO tHE_SetCountry (acCountry, acISOCode) VALUES ('Slovenija', 'SI');
                    INSERT INTO tHE_SetSubj (anQId, acSubject, acName2, acCountry, acBuyer, adTimeChg) VALUES
                    (1, 'S1', 'Kupac', 'Slovenija', 'T', '2026-01-10 10:00:00'), (2, 'S2', 'Drugi kupac', 'Slovenija', 'T', '2026-01-12 10:00:00')");
                site.Rows("RC", @"INSERT INTO tRA_SetCountry (anCountryId, acCountry, acCountryCode) VALUES (1, 'Slovenija', 'SI');
                    INSERT INTO tRA_SetSubj (site_id, code, name, is_vat, is_active, acBuyer, acSupplier, acWarehouse, acDept, anCountryId, version_uts, system_version_uts) VALUES
                    (1, 'S1', 'Kupac RC', 'N', 'Y', 'Y', 'N', 'N', 'N', 1, '2026-01-20 10:00:00', '2026-01-20 10:00:00'),
                    (1, 'R1', 'Kupac s blagajne', 'N', 'Y', 'Y', 'N', 'N', 'N', 1, '2026-01-15 10:00:00', '2026-01-15 10:00:00')");

                var affected = new SubjectProcessor(site.Master, site.Client, site.Mapping, 100)
                    .process(RcSyncSite.MasterSiteId, RcSyncSite.LocalSiteId, RcSyncSite.LastSync, RcSyncSite.Now, site.LastSyncStatus, ApiTestServer.PantheonConnectionString, RcSyncSite.Rc).Result;

                Assert.Equal(1, affected);
                Assert.Equal("Drugi kupac", site.Rows("RC", "SELECT name FROM tRA_SetSubj WHERE code = 'S2'"));
                Assert.Equal("Kupac RC", site.Rows("Pantheon", "SELECT acName2 FROM tHE_SetSubj WHERE anQId = 1"));
                Assert.Equal("Kupac s blagajne", site.Rows("Pantheon", "SELECT acName2 FROM tHE_SetSubj WHERE acSubject = 'R1'"));
                Assert.Equal("S1=1,S2=2,R1=3", site.Rows("RC", @"SELECT group_concat(s.code || '=' || m.pantheon_id) FROM tRA_SyncDataMapping m
                    JOIN tRA_SetSubj s ON s.partner_id = m.local_id WHERE m.table_name = 'tRA_SetSubj'"));
            }
        }
    
        [Fact]
        public void PaymentMethodProcessor_LogsTheRowThePantheonSideRefuses_AndMapsNothingForIt()
        {
            using (var site = new RcSyncSite())
            {
                site.Rows("RC", @"INSERT INTO tRA_SetPayMet (payment_type_id, site_id, payment_method, name, code, pantheon_code, version_uts, system_version_uts) VALUES
                    (5, 1, 'O', 'Code too long', 'LONG', 'LONG', '2026-01-15 10:00:00', '2026-01-15 10:00:00')");

                new PaymentMethodProcessor(site.Master, site.Client, site.Mapping, 100)
                    .process(RcSyncSite.MasterSiteId, RcSyncSite.LocalSiteId, RcSyncSite.LastSync, RcSyncSite.Now, site.LastSyncStatus, ApiTestServer.PantheonConnectionString, RcSyncSite.Rc).Wait();

                Assert.Equal("7 5 TRANSFER_PAYMENTMETHODS code length is 4. Max length is 3.", site.Rows("RcMaster", "SELECT site_id || ' ' || referred_id || ' ' || type || ' ' || data FROM tRA_SyncErrorData"));
                Assert.Equal(0L, site.Rows("Pantheon", "SELECT count(*) FROM tHE_SetPayMet"));
                Assert.Equal(0L, site.Rows("RC", "SELECT count(*) FROM tRA_SyncDataMapping"));
            }
        }

        [Fact]
        public void DataMapping_AnRcRowWhosePantheonCodeIsAlreadyMappedToAnotherRow_StopsTheProcessorAsAKeyCollision()
        {
            using (var site = new RcSyncSite())
            {
                site.Rows("Pantheon", "INSERT INTO tHE_SetPayMet (anQId, acPayMethod, acName, acFiscalGroup, adTimeChg) VALUES (1, 'G', 'Cash', 'G', '2026-01-10 10:00:00')");
                site.Rows("RC", @"INSERT INTO tRA_SetPayMet (payment_type_id, site_id, name, code, pantheon_code, system_version_uts) VALUES
                    (1, 1, 'Cash', 'G', 'G', '2025-06-01 10:00:00'), (2, 1, 'Cash again', 'G', 'G', '2026-01-15 10:00:00');
                    INSERT INTO tRA_SyncDataMapping (table_name, local_id, pantheon_id) VALUES ('tRA_SetPayMet', 1, 1)");

                var result = new PaymentMethodProcessor(site.Master, site.Client, site.Mapping, 100)
                    .process(RcSyncSite.MasterSiteId, RcSyncSite.LocalSiteId, RcSyncSite.LastSync, RcSyncSite.Now, site.LastSyncStatus, ApiTestServer.PantheonConnectionString, RcSyncSite.Rc).Result;

                Assert.Equal(-1, result);
                Assert.Equal("DATAMAP_PAYMENTMETHODS Data mapping failed.", site.Rows("RcMaster", "SELECT type || ' ' || message FROM tRA_SyncErrorData"));
                Assert.Equal(1L, site.Rows("RC", "SELECT count(*) FROM tRA_SyncDataMapping"));
            }
        }
    }
}
