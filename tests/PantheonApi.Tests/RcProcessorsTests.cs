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
                    (1, 'R1', 'Kupac s blagajne', 'N', 'Y', 'Y', 'N', 'N', 'N', 1, '2026-01-15 10:00:00', '2026-01-15 10:00:00'),
                    (1, 'D1', 'Obrisani kupac', 'N', 'Y', 'Y', 'N', 'N', 'N', 1, '2025-12-01 10:00:00', '2025-12-01 10:00:00');
                    INSERT INTO tRA_SyncDataMapping (table_name, local_id, pantheon_id) VALUES ('tRA_SetSubj', 3, 9)");
                site.Rows("Pantheon", "INSERT INTO tPA_PrimaryKeyStringDeletes (anQId, TableName, PrimaryKey, Created) VALUES (9, 'tHE_SetSubj', 'D1', '2026-01-05 10:00:00')");

                var affected = new SubjectProcessor(site.Master, site.Client, site.Mapping, 100)
                    .process(RcSyncSite.MasterSiteId, RcSyncSite.LocalSiteId, RcSyncSite.LastSync, RcSyncSite.Now, site.LastSyncStatus, ApiTestServer.PantheonConnectionString, RcSyncSite.Rc).Result;

                Assert.Equal(2, affected);
                Assert.Equal("N", site.Rows("RC", "SELECT is_active FROM tRA_SetSubj WHERE code = 'D1'"));
                Assert.Equal("Drugi kupac", site.Rows("RC", "SELECT name FROM tRA_SetSubj WHERE code = 'S2'"));
                Assert.Equal("Kupac RC", site.Rows("Pantheon", "SELECT acName2 FROM tHE_SetSubj WHERE anQId = 1"));
                Assert.Equal("Kupac s blagajne", site.Rows("Pantheon", "SELECT acName2 FROM tHE_SetSubj WHERE acSubject = 'R1'"));
                Assert.Equal("D1=9,S1=1,S2=2,R1=3", site.Rows("RC", @"SELECT group_concat(s.code || '=' || m.pantheon_id) FROM tRA_SyncDataMapping m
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
    
        [Fact]
        public void ItemTypeProcessor_MapsByCode_InsertsPantheonTypesInRc_AndRcTypesInPantheon()
        {
            using (var site = new RcSyncSite())
            {
                site.Rows("Pantheon", @"INSERT INTO tHE_SetItemType (anQId, acSetOfItem, acType, acName, adTimeChg) VALUES
                    (1, 'BLA', 'B', 'Goods', '2026-01-10 10:00:00'), (2, 'USL', 'U', 'Services', '2026-01-12 10:00:00')");
                site.Rows("RC", @"INSERT INTO tRA_SetItemType (site_id, acSetOfItem, acType, acName, version_uts, system_version_uts) VALUES
                    (1, 'BLA', 'B', 'Roba', '2026-01-20 10:00:00', '2026-01-20 10:00:00'), (1, 'RCT', 'B', 'Blagajna', '2026-01-15 10:00:00', '2026-01-15 10:00:00')");

                var affected = new ItemTypeProcessor(site.Master, site.Client, site.Mapping, 100)
                    .process(RcSyncSite.MasterSiteId, RcSyncSite.LocalSiteId, RcSyncSite.LastSync, RcSyncSite.Now, site.LastSyncStatus, ApiTestServer.PantheonConnectionString, RcSyncSite.Rc).Result;

                Assert.Equal(1, affected);
                Assert.Equal("Services", site.Rows("RC", "SELECT acName FROM tRA_SetItemType WHERE acSetOfItem = 'USL'"));
                Assert.Equal("Roba", site.Rows("Pantheon", "SELECT acName FROM tHE_SetItemType WHERE anQId = 1"));
                Assert.Equal("Blagajna", site.Rows("Pantheon", "SELECT acName FROM tHE_SetItemType WHERE acSetOfItem = 'RCT'"));
                Assert.Equal("BLA=1,USL=2,RCT=3", site.Rows("RC", @"SELECT group_concat(t.acSetOfItem || '=' || m.pantheon_id) FROM tRA_SyncDataMapping m
                    JOIN tRA_SetItemType t ON t.setItemType_id = m.local_id WHERE m.table_name = 'tRA_SetItemType'"));
            }
        }

        [Fact]
        public void ItemTypeProcessor_SkipsAMappingWhoseRcRowIsGone_RunAfterRun()
        {
            using (var site = new RcSyncSite())
            {
                site.Rows("Pantheon", "INSERT INTO tHE_SetItemType (anQId, acSetOfItem, acType, acName, adTimeChg) VALUES (1, 'BLA', 'B', 'Goods', '2026-01-10 10:00:00')");
                site.Rows("RC", "INSERT INTO tRA_SyncDataMapping (table_name, local_id, pantheon_id) VALUES ('tRA_SetItemType', 42, 1)");

                for (int run = 0; run < 2; run++)
                {
                    Assert.Equal(0, new ItemTypeProcessor(site.Master, site.Client, site.Mapping, 100)
                        .process(RcSyncSite.MasterSiteId, RcSyncSite.LocalSiteId, RcSyncSite.LastSync, RcSyncSite.Now, site.LastSyncStatus, ApiTestServer.PantheonConnectionString, RcSyncSite.Rc).Result);
                }
                Assert.Equal(1L, site.Rows("RC", "SELECT count(*) FROM tRA_SyncDataMapping"));
            }
        }

        [Fact]
        public void ItemCategoryProcessor_MapsByCode_InsertsPantheonCategoriesInRc_AndRcCategoriesInPantheon()
        {
            using (var site = new RcSyncSite())
            {
                site.Rows("Pantheon", @"INSERT INTO tHE_SetItemCateg (anQId, acClassif, acName, adTimeChg) VALUES
                    (1, 'FOOD', 'Food', '2026-01-10 10:00:00'), (2, 'DRINK', 'Drinks', '2026-01-12 10:00:00')");
                site.Rows("RC", @"INSERT INTO tRA_SetItemCateg (site_id, code, name, version_uts, system_version_uts) VALUES
                    (1, 'FOOD', 'Hrana', '2026-01-20 10:00:00', '2026-01-20 10:00:00'), (1, 'SWEET', 'Slatkiši', '2026-01-15 10:00:00', '2026-01-15 10:00:00')");

                var affected = new ItemCategoryProcessor(site.Master, site.Client, site.Mapping, 100)
                    .process(RcSyncSite.MasterSiteId, RcSyncSite.LocalSiteId, RcSyncSite.LastSync, RcSyncSite.Now, site.LastSyncStatus, ApiTestServer.PantheonConnectionString, RcSyncSite.Rc).Result;

                Assert.Equal(1, affected);
                Assert.Equal("Drinks", site.Rows("RC", "SELECT name FROM tRA_SetItemCateg WHERE code = 'DRINK'"));
                Assert.Equal("Hrana", site.Rows("Pantheon", "SELECT acName FROM tHE_SetItemCateg WHERE anQId = 1"));
                Assert.Equal("Slatkiši", site.Rows("Pantheon", "SELECT acName FROM tHE_SetItemCateg WHERE acClassif = 'SWEET'"));
                Assert.Equal("FOOD=1,DRINK=2,SWEET=3", site.Rows("RC", @"SELECT group_concat(c.code || '=' || m.pantheon_id) FROM tRA_SyncDataMapping m
                    JOIN tRA_SetItemCateg c ON c.product_category_id = m.local_id WHERE m.table_name = 'tRA_SetItemCateg'"));
            }
        }

        [Fact]
        public void MeasureProcessor_MapsByCode_InsertsPantheonUnitsInRc_AndRcUnitsInPantheon()
        {
            using (var site = new RcSyncSite())
            {
                site.Rows("Pantheon", @"INSERT INTO tHE_SetUm (anQId, acUM, acName, adTimeChg) VALUES
                    (1, 'KOM', 'Piece', '2026-01-10 10:00:00'), (2, 'KG', 'Kilogram', '2026-01-12 10:00:00')");
                site.Rows("RC", @"INSERT INTO tRA_SetUM (site_id, code, pantheon_code, measure_ref, name, unit, quantity, version_uts, system_version_uts) VALUES
                    (1, 'KOM', 'KOM', 'KOM', 'Komad', 'kom', 1, '2026-01-20 10:00:00', '2026-01-20 10:00:00'),
                    (1, 'PAK', 'PAK', 'PAK', 'Paket', 'kom', 1, '2026-01-15 10:00:00', '2026-01-15 10:00:00')");

                var affected = new MeasureProcessor(site.Master, site.Client, site.Mapping, 100)
                    .process(RcSyncSite.MasterSiteId, RcSyncSite.LocalSiteId, RcSyncSite.LastSync, RcSyncSite.Now, site.LastSyncStatus, ApiTestServer.PantheonConnectionString, RcSyncSite.Rc).Result;

                Assert.Equal(1, affected);
                Assert.Equal("Kilogram", site.Rows("RC", "SELECT name FROM tRA_SetUM WHERE code = 'KG'"));
                Assert.Equal("Komad", site.Rows("Pantheon", "SELECT acName FROM tHE_SetUm WHERE anQId = 1"));
                Assert.Equal("Paket", site.Rows("Pantheon", "SELECT acName FROM tHE_SetUm WHERE acUM = 'PAK'"));
                Assert.Equal("KOM=1,KG=2,PAK=3", site.Rows("RC", @"SELECT group_concat(u.code || '=' || m.pantheon_id) FROM tRA_SyncDataMapping m
                    JOIN tRA_SetUM u ON u.measure_id = m.local_id WHERE m.table_name = 'tRA_SetUM'"));
            }
        }
    
        // Type BLA, category FOOD, unit KOM and VAT 25 are on both sides and mapped (tax group 1 is Pantheon's 25).
        private static RcSyncSite WithItemDependencies()
        {
            var site = new RcSyncSite();
            site.Rows("Pantheon", @"INSERT INTO tHE_SetItemType (anQId, acSetOfItem, acType, acName, adTimeChg) VALUES (1, 'BLA', 'B', 'Goods', '2025-01-01 10:00:00');
                INSERT INTO tHE_SetItemCateg (anQId, acClassif, acName, adTimeChg) VALUES (1, 'FOOD', 'Food', '2025-01-01 10:00:00');
                INSERT INTO tHE_SetUm (anQId, acUM, acName, adTimeChg) VALUES (1, 'KOM', 'Piece', '2025-01-01 10:00:00');
                INSERT INTO tHE_SetTax (anQId, acVATCode, acName, anVAT, adTimeChg) VALUES (1, '25', 'PDV 25%', 25, '2025-01-01 10:00:00')");
            site.Rows("RC", @"INSERT INTO tRA_SetItemType (setItemType_id, site_id, acSetOfItem, acType, acName) VALUES (1, 1, 'BLA', 'B', 'Goods');
                INSERT INTO tRA_SetItemCateg (product_category_id, site_id, code, name) VALUES (1, 1, 'FOOD', 'Food');
                INSERT INTO tRA_SetUM (measure_id, site_id, code, pantheon_code, measure_ref, name) VALUES (1, 1, 'KOM', 'KOM', 'KOM', 'Piece');
                INSERT INTO tRA_SetTaxGroup (tax_group_id, site_id, code, pantheon_code, is_active) VALUES (1, 1, '25', '25', 'Y');
                INSERT INTO tRA_SetTax (tax_id, site_id, code, pantheon_code, factor) VALUES (1, 1, '25', '25', 0.25);
                INSERT INTO tRA_SetTaxGroupTax (tax_group_id, tax_id) VALUES (1, 1);
                INSERT INTO tRA_SyncTaxesMapping (tax_id, tax_group_id, pantheon_code) VALUES (1, 1, '25');
                INSERT INTO tRA_SyncDataMapping (table_name, local_id, pantheon_id) VALUES ('tRA_SetItemType', 1, 1), ('tRA_SetItemCateg', 1, 1), ('tRA_SetUM', 1, 1)");
            return site;
        }

        [Fact]
        public void ItemProcessor_MapsByCode_InsertsPantheonItemsInRc_AndRcItemsInPantheon()
        {
            using (var site = WithItemDependencies())
            {
                site.Rows("Pantheon", @"INSERT INTO tHE_SetItem (anQId, acIdent, acName, acUm, acVATCode, anVAT, acClassif, acSetOfItem, anRTPrice, anSalePrice, anMinStock, acActive, adTimeChg) VALUES
                    (1, '1001', 'Bread', 'KOM', '25', 25, 'FOOD', 'BLA', 1, 1.25, 0, 'T', '2026-01-10 10:00:00'),
                    (2, '1002', 'Juice', 'KOM', '25', 25, 'FOOD', 'BLA', 2, 2.5, 0, 'T', '2026-01-12 10:00:00')");
                site.Rows("RC", @"INSERT INTO tRA_SetItem (site_id, code, name, measure_id, tax_group_id, product_category_id, setItemType_id, price, price_fee, price_with_tax,
                    default_quantity, is_active, is_scale, is_whole, is_for_sale, version_uts, system_version_uts) VALUES
                    (1, '1001', 'Kruh', 1, 1, 1, 1, 1, 0.25, 1.25, 1, 'Y', 'N', 'Y', 'Y', '2026-01-20 10:00:00', '2026-01-20 10:00:00'),
                    (1, 'R01', 'Kava', 1, 1, 1, 1, 2, 0, 2.5, 1, 'Y', 'N', 'Y', 'Y', '2026-01-15 10:00:00', '2026-01-15 10:00:00'),
                    (1, 'D01', 'Deleted', 1, 1, 1, 1, 2, 0, 2.5, 1, 'Y', 'N', 'Y', 'Y', '2025-12-01 10:00:00', '2025-12-01 10:00:00');
                    INSERT INTO tRA_SyncDataMapping (table_name, local_id, pantheon_id) VALUES ('tRA_SetItem', 3, 9)");
                site.Rows("Pantheon", "INSERT INTO tPA_PrimaryKeyStringDeletes (anQId, TableName, PrimaryKey, Created) VALUES (9, 'tHE_SetItem', 'D01', '2026-01-05 10:00:00')");

                var affected = new ItemProcessor(site.Master, site.Client, site.Mapping, 100)
                    .process(RcSyncSite.MasterSiteId, RcSyncSite.LocalSiteId, RcSyncSite.LastSync, RcSyncSite.Now, site.LastSyncStatus, ApiTestServer.PantheonConnectionString, RcSyncSite.Rc).Result;

                Assert.Equal(2, affected);
                Assert.Equal("N", site.Rows("RC", "SELECT is_active FROM tRA_SetItem WHERE code = 'D01'"));
                Assert.Equal("Juice 1 1 1 1", site.Rows("RC", "SELECT name || ' ' || measure_id || ' ' || tax_group_id || ' ' || product_category_id || ' ' || setItemType_id FROM tRA_SetItem WHERE code = '1002'"));
                Assert.Equal("Kruh", site.Rows("Pantheon", "SELECT acName FROM tHE_SetItem WHERE anQId = 1"));
                Assert.Equal(1.0, site.Rows("Pantheon", "SELECT anRTPrice FROM tHE_SetItem WHERE anQId = 1"));
                Assert.Equal("Kava KOM 25 FOOD BLA", site.Rows("Pantheon", "SELECT acName || ' ' || acUm || ' ' || acVATCode || ' ' || acClassif || ' ' || acSetOfItem FROM tHE_SetItem WHERE acIdent = 'R01'"));
                Assert.Equal("D01=9,1001=1,1002=2,R01=3", site.Rows("RC", @"SELECT group_concat(i.code || '=' || m.pantheon_id) FROM tRA_SyncDataMapping m
                    JOIN tRA_SetItem i ON i.product_id = m.local_id WHERE m.table_name = 'tRA_SetItem'"));
            }
        }
    
        [Fact]
        public void StockProcessor_PutsPantheonStockOfMappedItemsInTheirRcWarehouse_OrTheDefaultOne()
        {
            using (var site = new RcSyncSite())
            {
                site.Rows("Pantheon", @"INSERT INTO tHE_SetItem (anQId, acIdent, acName, adTimeChg) VALUES (1, '1001', 'Bread', '2025-01-01 10:00:00'), (2, '1002', 'Juice', '2025-01-01 10:00:00');
                    INSERT INTO tHE_SetSubj (anQId, acSubject, acWarehouse, adTimeChg) VALUES (3, 'W1', 'T', '2025-01-01 10:00:00');
                    INSERT INTO tHE_Stock (acWarehouse, acIdent, anStock, adTimeChg) VALUES
                    ('W1', '1001', 5, '2026-01-10 10:00:00'), ('WX', '1001', 7, '2026-01-11 10:00:00'), ('W1', '1002', 9, '2026-01-12 10:00:00'), ('W1', '9999', 4, '2026-01-12 10:00:00')");
                site.Rows("RC", @"INSERT INTO tRA_SetSubj (partner_id, site_id, code, acWarehouse) VALUES (1, 1, 'MAIN', 'Y'), (2, 1, 'W1', 'Y');
                    INSERT INTO tRA_SetItem (product_id, site_id, code) VALUES (1, 1, '1001');
                    INSERT INTO tRA_Stock (site_id, warehouse_id, product_id, quantity) VALUES (1, 1, 1, 3);
                    INSERT INTO tRA_SyncDataMapping (table_name, local_id, pantheon_id) VALUES ('tRA_SetItem', 1, 1), ('tRA_SetSubj', 2, 3)");

                var affected = new StockProcessor(site.Master, site.Client, site.Mapping)
                    .process(RcSyncSite.MasterSiteId, RcSyncSite.LocalSiteId, RcSyncSite.LastSync, RcSyncSite.Now, site.LastSyncStatus, ApiTestServer.PantheonConnectionString, RcSyncSite.Rc).Result;

                Assert.Equal(2, affected);
                Assert.Equal("1:7,2:5", site.Rows("RC", "SELECT group_concat(warehouse_id || ':' || CAST(quantity AS INT)) FROM (SELECT * FROM tRA_Stock WHERE product_id = 1 ORDER BY warehouse_id)"));
                Assert.Equal(2L, site.Rows("RC", "SELECT count(*) FROM tRA_Stock"));
            }
        }
    
        // Invoice 1 of device 1 (doc type 3000) sold two 1001 at 5 with VAT 25 to ACME, paid 10 in cash (G), in closing 7 (doc type 3900);
        // item, unit, payment method and subject are mapped to Pantheon's.
        private static RcSyncSite WithSale()
        {
            var site = WithItemDependencies();
            site.Rows("Pantheon", @"INSERT INTO tPA_SetDocType (acDocType, acIssuer, acReceiver, acDept, acType, acPayOrdCurr) VALUES
                    ('3000', 'MP1', 'KUPAC', 'MP1', 'I', 'EUR'), ('3900', NULL, NULL, 'MP1', 'C', 'EUR');
                INSERT INTO tHE_SetSubj (anQId, acSubject, acWayOfSale) VALUES (1, 'ACME', 'V');
                INSERT INTO tHE_SetItem (anQId, acIdent, acName, acUm, acVATCode, anVAT, acClassif, acSetOfItem, anRTPrice, anSalePrice, anMinStock, acActive, adTimeChg) VALUES
                    (1, '1001', 'Bread', 'KOM', '25', 25, 'FOOD', 'BLA', 4, 5, 0, 'T', '2025-01-01 10:00:00');
                INSERT INTO tHE_SetPayMet (anQId, acPayMethod, acName) VALUES (1, 'G', 'Cash')");
            site.Rows("RC", @"INSERT INTO tRA_SetDocType (anDocTypeId, anDevice_id, acDocType, acType) VALUES (1, 1, '3000', 'M'), (2, 9, '3900', 'C');
                INSERT INTO tRA_SetSubj (partner_id, site_id, code) VALUES (1, 1, 'ACME');
                INSERT INTO tRA_SetItem (product_id, site_id, code) VALUES (1, 1, '1001');
                INSERT INTO tRA_SetPayMet (payment_type_id, site_id, code, pantheon_code) VALUES (1, 1, 'G', 'G');
                INSERT INTO tRA_SyncDataMapping (table_name, local_id, pantheon_id) VALUES ('tRA_SetSubj', 1, 1), ('tRA_SetItem', 1, 1), ('tRA_SetPayMet', 1, 1);
                INSERT INTO tRA_CashReg (journal_id, site_id, anDocTypeId, anJournalNum, start_uts, end_uts, total_revenue, version_uts) VALUES
                    (7, 1, 2, 5, '2026-01-10 08:00:00', '2026-01-10 20:00:00', 10, '2026-01-10 20:00:00');
                INSERT INTO tRA_Move (invoice_id, site_id, device_id, journal_id, partner_id, invoice_type, invoice_ref, invoice_uts, total_amount, total_tax,
                    total_amount_with_tax, zki_code, jir_code, is_canceled, version_uts) VALUES
                    (1, 1, 1, 7, 1, 'I', 'PP1-1-1', '2026-01-10 10:00:00', 8, 2, 10, 'zki1', 'jir1', 'N', '2026-01-10 10:00:00');
                INSERT INTO tRA_MoveItem (invoice_id, product_id, product_name, quantity, measure_ref, tax_group_id, price, price_with_tax, original_price_with_tax,
                    original_price_fee, discount_factor) VALUES (1, 1, 'Bread', 2, 'KOM', 1, 4, 5, 5, 0, 0);
                INSERT INTO tRA_MoveCash (invoice_id, payment_type_id, amount) VALUES (1, 1, 10)");
            return site;
        }

        [Fact]
        public void InvoiceProcessor_WritesTheRcInvoiceInPantheonWithItsItemsAndPayments()
        {
            using (var site = WithSale())
            {
                var transferred = new InvoiceProcessor(site.Master, site.Client)
                    .process(RcSyncSite.MasterSiteId, RcSyncSite.LocalSiteId, RcSyncSite.LastSync, RcSyncSite.Now, RcSyncSite.LastSync, site.LastSyncStatus, ApiTestServer.PantheonConnectionString, RcSyncSite.Rc).Result;

                Assert.Equal(1, transferred);
                Assert.Equal("3000 ACME 10", site.Rows("Pantheon", "SELECT acDocType || ' ' || acReceiver || ' ' || anForPay FROM tHE_Move"));
                Assert.Equal("1001 KOM 2", site.Rows("Pantheon", "SELECT acIdent || ' ' || acUM || ' ' || CAST(anQty AS INT) FROM tHE_MoveItem"));
                Assert.Equal("G 10", site.Rows("Pantheon", "SELECT acPayMethod || ' ' || CAST(anAmount AS INT) FROM tHE_MoveCash"));
            }
        }

        [Fact]
        public void CashRegisterProcessor_WritesTheRcClosingInPantheonWithItsPaymentsAndInvoices()
        {
            using (var site = WithSale())
            {
                var transferred = new CashRegisterProcessor(site.Master, site.Client)
                    .process(RcSyncSite.MasterSiteId, RcSyncSite.LocalSiteId, RcSyncSite.LastSync, RcSyncSite.Now, RcSyncSite.LastSync, site.LastSyncStatus, ApiTestServer.PantheonConnectionString, RcSyncSite.Rc).Result;

                Assert.Equal(1, transferred);
                Assert.Equal("3900 5 10", site.Rows("Pantheon", "SELECT acDocType || ' ' || CAST(substr(acDoc1, -5) AS INT) || ' ' || CAST(anValue AS INT) FROM tHE_CashReg"));
                Assert.Equal("G 10", site.Rows("Pantheon", "SELECT acPayMethod || ' ' || CAST(anAmount AS INT) FROM tHE_CashRegItem"));
                Assert.Equal(1L, site.Rows("Pantheon", "SELECT count(*) FROM tHE_LinkMoveCashReg"));
            }
        }
    }
}
