using System;
using System.Collections.Generic;
using System.Linq;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts.RC;
using Xunit;

namespace PantheonApi.Tests
{
    public class ItemsTests
    {
        private const string Url = "api/b170000/r0/Items/";

        private static readonly DateTime Time = new DateTime(2026, 3, 1, 12, 0, 0);

        // Three rows of each concept changed in January 2026 (by anQId) and one in 2025; item 2001 is made of 1001 (twice) and 1002, 2002 of 1001.
        private static ApiTestServer WithItems()
        {
            var server = new ApiTestServer();
            server.Databases.Execute("Pantheon", @"
                INSERT INTO tHE_SetTax (anQId, acVATCode, acName, anVAT, adTimeChg) VALUES
                    (1, '25', 'PDV 25%', 25, '2026-01-01 10:00:00'), (2, '13', 'PDV 13%', 13, '2026-01-02 10:00:00'),
                    (3, '05', 'PDV 5%', 5, '2026-01-03 10:00:00'), (4, '00', 'PDV 0%', 0, '2025-06-01 10:00:00');
                INSERT INTO tHE_SetItemType (anQId, acSetOfItem, acType, acName, adTimeChg) VALUES
                    (1, 'BLA', 'B', 'Goods', '2026-01-01 10:00:00'), (2, 'USL', 'U', 'Services', '2026-01-02 10:00:00'),
                    (3, 'PRO', 'P', 'Products', '2026-01-03 10:00:00'), (4, 'MAT', 'M', 'Material', '2025-06-01 10:00:00');
                INSERT INTO tHE_SetItemCateg (anQId, acClassif, acName, adTimeChg) VALUES
                    (1, 'FOOD', 'Food', '2026-01-01 10:00:00'), (2, 'DRINK', 'Drinks', '2026-01-02 10:00:00'),
                    (3, 'SNACK', 'Snacks', '2026-01-03 10:00:00'), (4, 'OTHER', 'Other', '2025-06-01 10:00:00');
                INSERT INTO tHE_SetUm (anQId, acUM, acName, adTimeChg) VALUES
                    (1, 'KOM', 'Piece', '2026-01-01 10:00:00'), (2, 'KG', 'Kilogram', '2026-01-02 10:00:00'),
                    (3, 'L', 'Litre', '2026-01-03 10:00:00'), (4, 'M', 'Metre', '2025-06-01 10:00:00');
                INSERT INTO tHE_SetItem (anQId, acIdent, acName, acUm, acVATCode, anVAT, acClassif, acSetOfItem, anRTPrice, anSalePrice, anMinStock, acActive, adTimeChg) VALUES
                    (1, '1001', 'Bread', 'KOM', '05', 5, 'FOOD', 'BLA', 1, 1.05, 0, 'T', '2026-01-01 10:00:00'),
                    (2, '1002', 'Juice', 'L', '25', 25, 'DRINK', 'BLA', 2, 2.5, 1, 'T', '2026-01-02 10:00:00'),
                    (3, '2001', 'Sandwich', 'KOM', '13', 13, 'FOOD', 'PRO', 3, 3.39, 0, 'T', '2026-01-03 10:00:00'),
                    (4, '2002', 'Toast', 'KOM', '13', 13, 'FOOD', 'PRO', 2, 2.26, 0, 'F', '2025-06-01 10:00:00');
                INSERT INTO tHE_SetItemExtItemSubj (acIdent, acCode, acDefault) VALUES ('1001', '3850001', 'T'), ('1002', '3850002', 'T');
                INSERT INTO tHE_SetProdSt (acIdent, acIdentChild, anQty, acUM) VALUES
                    ('2001', '1001', 1, 'KOM'), ('2001', '1001', 1, 'KOM'), ('2001', '1002', 0.2, 'L'), ('2002', '1001', 1, 'KOM'), ('1001', '1002', 1, 'L');
                INSERT INTO tPA_PrimaryKeyStringChanges (anQId, TableName, OldKey, NewKey, Created) VALUES
                    (1, 'tHE_SetTax', '22', '25', '2026-01-05 10:00:00'), (2, 'tHE_SetItemType', 'SRV', 'USL', '2026-01-05 10:00:00'),
                    (2, 'tHE_SetItemCateg', 'DRINKS', 'DRINK', '2026-01-05 10:00:00'), (2, 'tHE_SetUm', 'KGM', 'KG', '2026-01-05 10:00:00'),
                    (2, 'tHE_SetItem', '1002A', '1002', '2026-01-05 10:00:00');
                INSERT INTO tPA_PrimaryKeyStringDeletes (anQId, TableName, PrimaryKey, Created) VALUES
                    (9, 'tHE_SetTax', '10', '2026-01-06 10:00:00'), (8, 'tHE_SetTax', '11', '2025-01-06 10:00:00'), (9, 'tHE_SetItemType', 'OLD', '2026-01-06 10:00:00'),
                    (9, 'tHE_SetItemCateg', 'OLD', '2026-01-06 10:00:00'), (9, 'tHE_SetUm', 'OLD', '2026-01-06 10:00:00'), (9, 'tHE_SetItem', 'OLD', '2026-01-06 10:00:00')");
            return server;
        }

        private static object Window(ApiTestServer server) => new { server.DataLink, From = new DateTime(2026, 1, 1), To = new DateTime(2026, 2, 1), Skip = 1, Take = 1, IncludeDeleted = true };

        private static object Codes(ApiTestServer server, params string[] codes) => new { server.DataLink, Codes = codes };

        private static object Ids(ApiTestServer server, params int[] ids) => new { server.DataLink, Ids = ids };

        private static void AssertPrimaryKeyChanges(ApiTestServer server, string route, string oldKey, string newKey)
        {
            var changes = server.Post<PrimaryKeyStringChangesData>(Url + route, new { server.DataLink, From = new DateTime(2026, 1, 1), To = new DateTime(2026, 2, 1) });
            var renamed = Assert.Single(changes.ChangedKeys);
            Assert.Equal((2, oldKey, newKey), (renamed.anQId, renamed.OldKey, renamed.NewKey));
            Assert.Equal(new[] { 9 }, changes.DeletedAnQIds);
        }

        private static object Scalar(ApiTestServer server, string sql) => server.Databases.Execute("Pantheon", sql);

        [Fact]
        public void Taxes_AreGotChangedInTheWindowWithDeletesAndRenamedCodes_ByCodes_ByIds_AndAsAMap()
        {
            using (var server = WithItems())
            {
                var taxes = server.Post<tRA_TaxesWithDeletes_DestinationContract>(Url + "GetTaxes", Window(server));
                var tax = Assert.Single(taxes.Taxes);
                Assert.Equal(("13", "PDV 13%", 0.13m), (tax.code, tax.tax_ref, tax.factor));
                Assert.Equal(new[] { "10" }, taxes.DeletedTaxCodes.Select(deleted => deleted.code));
                Assert.Empty(taxes.ChangedTaxCodes);
                var all = server.Post<tRA_TaxesWithDeletes_DestinationContract>(Url + "GetTaxes", new { server.DataLink });
                Assert.Equal(4, all.Taxes.Count());
                Assert.Equal(("22", "25"), (all.ChangedTaxCodes.Single().OldKey, all.ChangedTaxCodes.Single().NewKey));

                Assert.Equal(new[] { 1, 3 }, server.Post<List<tRA_SetTax_DestinationContract>>(Url + "GetTaxesByCodes", Codes(server, "25", "05", "99")).Select(t => t.anQId).OrderBy(id => id));
                Assert.Equal("00", server.Post<List<tRA_SetTax_DestinationContract>>(Url + "GetTaxesByIds", Ids(server, 4)).Single().code);
                Assert.Equal(2, server.Post<List<RowIdCodeData>>(Url + "GetTaxesMapByCodes", Codes(server, "13")).Single().Id);
            }
        }

        [Fact]
        public void TransferTaxes_InsertsNewCodesUpdatesExistingOnesEvenWhenSentAsNewAndReportsInvalidRows()
        {
            using (var server = WithItems())
            {
                var response = server.Post<DataTransferResponse>(Url + "TransferTaxes", new
                {
                    server.DataLink,
                    TaxesToInsert = new[]
                    {
                        new tHE_SetTax_DestinationContract { ReferredId = 11, code = "10", tax_ref = "PDV 10%", factor = 10, system_version_uts = Time },
                        new tHE_SetTax_DestinationContract { ReferredId = 12, code = "25", tax_ref = "VAT 25%", factor = 25, system_version_uts = Time },
                        new tHE_SetTax_DestinationContract { ReferredId = 13, code = "123", tax_ref = "Too long", factor = 1, system_version_uts = Time },
                    },
                    TaxesToUpdate = new[] { new tHE_SetTax_DestinationContract { ReferredId = 14, code = "13", tax_ref = "VAT 13%", factor = 13, system_version_uts = Time } },
                });

                Assert.Equal(new[] { 13 }, response.Errors.Keys);
                Assert.Contains("code length is 3. Max length is 2.", response.Errors[13].ErrorMessages);
                Assert.Equal(5L, Scalar(server, "SELECT COUNT(*) FROM tHE_SetTax"));
                Assert.Equal("PDV 10%", Scalar(server, "SELECT acName FROM tHE_SetTax WHERE acVATCode = '10'"));
                Assert.Equal("VAT 25% VAT 13%", Scalar(server, "SELECT group_concat(acName, ' ') FROM tHE_SetTax WHERE anQId IN (1, 2)"));
            }
        }

        [Fact]
        public void ItemTypes_AreGotChangedInTheWindow_ByCodes_ByIds_AsAMap_AndWithTheirKeyChanges()
        {
            using (var server = WithItems())
            {
                var type = Assert.Single(server.Post<tRA_ItemTypesWithDeletes_DestinationContract>(Url + "GetItemTypes", Window(server)).Types);
                Assert.Equal(("USL", "U", "Services"), (type.acSetOfItem, type.acType, type.acName));
                Assert.Equal(4, server.Post<tRA_ItemTypesWithDeletes_DestinationContract>(Url + "GetItemTypes", new { server.DataLink }).Types.Count());
                Assert.Equal("Products", server.Post<List<tRA_SetItemType_DestinationContract>>(Url + "GetItemTypesByCodes", Codes(server, "PRO")).Single().acName);
                Assert.Equal("MAT", server.Post<List<tRA_SetItemType_DestinationContract>>(Url + "GetItemTypesByIds", Ids(server, 4)).Single().acSetOfItem);
                Assert.Equal(1, server.Post<List<RowIdCodeData>>(Url + "GetItemTypesMapByCodes", Codes(server, "BLA", "XYZ")).Single().Id);
                AssertPrimaryKeyChanges(server, "GetItemTypePrimaryKeyChanges", "SRV", "USL");
            }
        }

        [Fact]
        public void TransferItemTypes_InsertsNewUpdatesByPantheonIdAndReportsInvalidRows()
        {
            using (var server = WithItems())
            {
                var response = server.Post<DataTransferResponse>(Url + "TransferItemTypes", new
                {
                    server.DataLink,
                    ItemTypesToInsert = new[]
                    {
                        new tHE_SetItemType_DestinationContract { ReferredId = 11, acSetOfItem = "AMB", acType = "B", acName = "Packaging", system_version_uts = Time },
                        new tHE_SetItemType_DestinationContract { ReferredId = 12, acSetOfItem = "", acType = "B", system_version_uts = Time },
                    },
                    ItemTypesToUpdate = new[] { new tHE_SetItemType_DestinationContract { ReferredId = 13, PantheonId = 2, acSetOfItem = "USL", acType = "U", acName = "Labour", system_version_uts = Time } },
                });

                Assert.Equal(("AMB", 5), (response.InsertedRowIdCodes.Single().Code, response.InsertedRowIdCodes.Single().Id));
                Assert.Contains("acSetOfItem is not set.", response.Errors[12].ErrorMessages);
                Assert.Equal("Packaging", Scalar(server, "SELECT acName FROM tHE_SetItemType WHERE acSetOfItem = 'AMB'"));
                Assert.Equal("Labour", Scalar(server, "SELECT acName FROM tHE_SetItemType WHERE anQId = 2"));
            }
        }

        [Fact]
        public void ItemCategories_AreGotChangedInTheWindow_ByCodes_ByIds_AsAMap_AndWithTheirKeyChanges()
        {
            using (var server = WithItems())
            {
                var category = Assert.Single(server.Post<tRA_CategoriesWithDeletes_DestinationContract>(Url + "GetItemCategories", Window(server)).Categories);
                Assert.Equal(("DRINK", "Drinks"), (category.code, category.acName));
                Assert.Equal("Snacks", server.Post<List<tRA_SetItemCateg_DestinationContract>>(Url + "GetItemCategoriesByCodes", Codes(server, "SNACK")).Single().acName);
                Assert.Equal("OTHER", server.Post<List<tRA_SetItemCateg_DestinationContract>>(Url + "GetItemCategoriesByIds", Ids(server, 4)).Single().code);
                Assert.Equal(1, server.Post<List<RowIdCodeData>>(Url + "GetItemCategoriesMapByCodes", Codes(server, "FOOD")).Single().Id);
                AssertPrimaryKeyChanges(server, "GetItemCategoryPrimaryKeyChanges", "DRINKS", "DRINK");
            }
        }

        [Fact]
        public void TransferItemCategories_InsertsNewUpdatesByPantheonIdAndReportsInvalidRows()
        {
            using (var server = WithItems())
            {
                var response = server.Post<DataTransferResponse>(Url + "TransferItemCategories", new
                {
                    server.DataLink,
                    ItemCategoriesToInsert = new[]
                    {
                        new tHE_SetItemCateg_DestinationContract { ReferredId = 11, code = "FRUIT", acName = "Fruit", system_version_uts = Time },
                        new tHE_SetItemCateg_DestinationContract { ReferredId = 12, code = "NONAME", system_version_uts = Time },
                    },
                    ItemCategoriesToUpdate = new[] { new tHE_SetItemCateg_DestinationContract { ReferredId = 13, PantheonId = 3, code = "SNACK", acName = "Sweets", system_version_uts = Time } },
                });

                Assert.Equal("FRUIT", response.InsertedRowIdCodes.Single().Code);
                Assert.Contains("acName is not set.", response.Errors[12].ErrorMessages);
                Assert.Equal("Fruit", Scalar(server, "SELECT acName FROM tHE_SetItemCateg WHERE acClassif = 'FRUIT'"));
                Assert.Equal("Sweets", Scalar(server, "SELECT acName FROM tHE_SetItemCateg WHERE anQId = 3"));
            }
        }

        [Fact]
        public void MeasurementUnits_AreGotChangedInTheWindow_ByCodes_ByIds_AsAMap_AndWithTheirKeyChanges()
        {
            using (var server = WithItems())
            {
                var unit = Assert.Single(server.Post<tRA_MeasurementUnitsWithDeletes_DestinationContract>(Url + "GetMeasurementUnits", Window(server)).MeasurementUnits);
                Assert.Equal(("KG", "Kilogram"), (unit.code, unit.name));
                Assert.Equal("Litre", server.Post<List<tRA_SetUm_DestinationContract>>(Url + "GetMeasurementUnitsByCodes", Codes(server, "L")).Single().name);
                Assert.Equal("M", server.Post<List<tRA_SetUm_DestinationContract>>(Url + "GetMeasurementUnitsByIds", Ids(server, 4)).Single().code);
                Assert.Equal(1, server.Post<List<RowIdCodeData>>(Url + "GetMeasurementUnitsMapByCodes", Codes(server, "KOM")).Single().Id);
                AssertPrimaryKeyChanges(server, "GetMeasurementUnitPrimaryKeyChanges", "KGM", "KG");
            }
        }

        [Fact]
        public void TransferMeasurementUnits_InsertsNewCodesUpdatesExistingOnesEvenWhenSentAsNewAndReportsInvalidRows()
        {
            using (var server = WithItems())
            {
                var response = server.Post<DataTransferResponse>(Url + "TransferMeasurementUnits", new
                {
                    server.DataLink,
                    MeasurementUnitsToInsert = new[]
                    {
                        new tHE_SetUm_DestinationContract { ReferredId = 11, code = "PAK", name = "Pack", system_version_uts = Time },
                        new tHE_SetUm_DestinationContract { ReferredId = 12, code = "KOM", name = "Pieces", system_version_uts = Time },
                        new tHE_SetUm_DestinationContract { ReferredId = 13, code = "BOX", name = "Box" },
                    },
                    MeasurementUnitsToUpdate = new[] { new tHE_SetUm_DestinationContract { ReferredId = 14, PantheonId = 3, code = "L", name = "Liter", system_version_uts = Time } },
                });

                Assert.Equal("PAK", response.InsertedRowIdCodes.Single().Code);
                Assert.Equal(new[] { 13 }, response.Errors.Keys);
                Assert.Equal(5L, Scalar(server, "SELECT COUNT(*) FROM tHE_SetUm"));
                Assert.Equal("Pieces Liter Pack", Scalar(server, "SELECT group_concat(acName, ' ') FROM tHE_SetUm WHERE acUM IN ('KOM', 'L', 'PAK')"));
            }
        }

        [Fact]
        public void Items_AreGotChangedInTheWindowWithTheirUpcCode_ByCodes_ByIds_AsAMap_AndWithTheirKeyChanges()
        {
            using (var server = WithItems())
            {
                var item = Assert.Single(server.Post<tRA_ItemsWithDeletes_DestinationContract>(Url + "Get", Window(server)).Items);
                Assert.Equal(("1002", "Juice", "3850002", "L", 0.25m, 2.5f), (item.code, item.name, item.upc_code, item.tHE_SetItem_acUm, item.anVat, item.price_with_tax));
                var items = server.Post<List<tRA_SetItem_DestinationContract>>(Url + "GetByCodes", Codes(server, "2001", "2002"));
                Assert.Equal(new[] { ("2001", "Y", (string)null), ("2002", "N", null) }, items.Select(i => (i.code, i.is_active, i.upc_code)).OrderBy(i => i.code));
                Assert.Equal("Bread", server.Post<List<tRA_SetItem_DestinationContract>>(Url + "GetByIds", Ids(server, 1)).Single().name);
                Assert.Equal(3, server.Post<List<RowIdCodeData>>(Url + "GetMapByCodes", Codes(server, "2001")).Single().Id);
                AssertPrimaryKeyChanges(server, "GetPrimaryKeyChanges", "1002A", "1002");
            }
        }

        [Fact]
        public void Transfer_InsertsNewItemsWithTheirUpcCodeUpdatesByPantheonIdAndReportsInvalidRows()
        {
            using (var server = WithItems())
            {
                Func<int, string, string, string, tHE_SetItem_DestinationContract> item = (referredId, code, name, upc) => new tHE_SetItem_DestinationContract
                {
                    ReferredId = referredId, code = code, name = name, upc_code = upc, is_active = "T", tHE_SetItem_acUm = "KOM", acVatCode = "25", anVat = 25,
                    tHE_SetItem_acClassif = "FOOD", tHE_SetItem_acSetOfItem = "BLA", price = 4, price_with_tax = 5, min_stock = 2, system_version_uts = Time
                };
                var update = item(13, "1002", "Orange juice", "3850009");
                update.PantheonId = 2;
                var bread = item(14, "1001", "Bread", null);
                bread.PantheonId = 1;
                var response = server.Post<DataTransferResponse>(Url + "Transfer", new
                {
                    server.DataLink,
                    ItemsToInsert = new[] { item(11, "3001", "Cake", "3850003"), item(12, "3002", "", null) },
                    ItemsToUpdate = new[] { update, bread },
                });

                Assert.Equal("3001", response.InsertedRowIdCodes.Single().Code);
                Assert.Contains("name is not set.", response.Errors[12].ErrorMessages);
                Assert.Equal("Cake|5|3850003", Scalar(server, "SELECT i.acName || '|' || anSalePrice || '|' || e.acCode FROM tHE_SetItem i JOIN tHE_SetItemExtItemSubj e ON e.acIdent = i.acIdent WHERE i.acIdent = '3001'"));
                Assert.Equal("Orange juice|3850009", Scalar(server, "SELECT i.acName || '|' || e.acCode FROM tHE_SetItem i JOIN tHE_SetItemExtItemSubj e ON e.acIdent = i.acIdent WHERE i.anQId = 2"));
                Assert.Equal(2L, Scalar(server, "SELECT COUNT(*) FROM tHE_SetItemExtItemSubj WHERE acCode IS NOT NULL"));
            }
        }

        [Fact]
        public void GetParts_GivesThePartsOfTheAskedItemsWithTheirQuantitiesSummed()
        {
            using (var server = WithItems())
            {
                var parts = server.Post<List<tRA_SetProdSt_DestinationContract>>(Url + "GetParts", new { server.DataLink, ItemCodes = new[] { "2001", "2002" } });
                Assert.Equal(new[] { ("2001", "1001", 2m, "KOM"), ("2001", "1002", 0.2m, "L"), ("2002", "1001", 1m, "KOM") },
                    parts.Select(p => (p.tHE_SetProdSt_acIdent, p.tHE_SetProdSt_acIdentChild, p.quantity, p.tHE_SetUm_acUm)).OrderBy(p => p.Item1).ThenBy(p => p.Item2));
            }
        }
    }
}
