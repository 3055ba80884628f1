using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.Repositories.RcRepositories;
using PantheonApi.RaClientServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.RC
{
    // The maps between RC ids, Pantheon ids and Pantheon codes that the item and invoice transfers need, loaded per batch.
    public class RcSynchronizationManager
    {
        // RC items to Pantheon.
        public class RcItemDependencies
        {
            public Dictionary<int, int> MeasurementUnitRcToPaIdMap { get; private set; }
            public Dictionary<int, int> ItemCategoriesRcToPaIdMap { get; private set; }
            public Dictionary<int, int> ItemTypesRcToPaIdMap { get; private set; }
            public Dictionary<int, tRA_SetTaxGroup> ItemTaxesRcIdToRcDataMap { get; private set; }
            public Dictionary<int, string> ItemTaxesRcIdToPaCodeMap { get; private set; }
            public Dictionary<int, string> MeasurementUnitsPaIdToPaCodeMap { get; private set; }
            public Dictionary<int, string> ItemCategoriesPaIdToPaCodeMap { get; private set; }
            public Dictionary<int, string> ItemTypesPaIdToPaCodeMap { get; private set; }

            public async Task Initialize(string encryptedPantheonConnectionString, string rcConnectionString, int masterSiteId, int localSiteId, int build, int revision,
                IEnumerable<tRA_SetItem> rcItems, RcApiClient apiClient, RcDataMappingRepository rcDataMappingManager, RcItemManager rcItemManager)
            {
                MeasurementUnitRcToPaIdMap = await RcToPaIdMap(rcDataMappingManager, "tRA_SetUM", rcItems.Select(i => i.measure_id));
                ItemCategoriesRcToPaIdMap = await RcToPaIdMap(rcDataMappingManager, "tRA_SetItemCateg", rcItems.Select(i => i.product_category_id));
                ItemTypesRcToPaIdMap = await RcToPaIdMap(rcDataMappingManager, "tRA_SetItemType", rcItems.Where(i => i.setItemType_id.HasValue).Select(i => i.setItemType_id.Value));

                var taxGroupIds = rcItems.Select(i => i.tax_group_id).Distinct().ToList();
                ItemTaxesRcIdToRcDataMap = (await rcItemManager.GetTaxGroupsByIdsAsync(rcConnectionString, taxGroupIds)).ToDictionary(g => g.tax_group_id);
                ItemTaxesRcIdToPaCodeMap = (await rcDataMappingManager.GetTaxesMapping(null, null, taxGroupIds, true, false)).ToDictionary(m => m.tax_group_id, m => m.pantheon_code);

                MeasurementUnitsPaIdToPaCodeMap = (await apiClient.GetUnitsOfMeasureByIds(encryptedPantheonConnectionString, masterSiteId, build, revision, MeasurementUnitRcToPaIdMap.Values.Distinct()))
                    .ToDictionary(u => u.anQId, u => u.code.TrimEnd());
                ItemCategoriesPaIdToPaCodeMap = (await apiClient.GetItemCategoriesByIds(encryptedPantheonConnectionString, masterSiteId, build, revision, ItemCategoriesRcToPaIdMap.Values.Distinct()))
                    .ToDictionary(c => c.anQId, c => c.code.TrimEnd());
                ItemTypesPaIdToPaCodeMap = (await apiClient.GetItemTypesByIds(encryptedPantheonConnectionString, masterSiteId, build, revision, ItemTypesRcToPaIdMap.Values.Distinct()))
                    .ToDictionary(t => t.anQId, t => t.acSetOfItem.TrimEnd());
            }
        }

        // Pantheon items to RC.
        public class PantheonItemDependencies
        {
            public Dictionary<string, int> MeasurementUnitPaCodeToIdMap { get; private set; }
            public Dictionary<int, int> MeasurementUnitPaToRcIdMap { get; private set; }
            public Dictionary<string, int> ItemCategoriesPaCodeToIdMap { get; private set; }
            public Dictionary<int, int> ItemCategoriesPaToRcIdMap { get; private set; }
            public Dictionary<string, tRA_SetItemType_DestinationContract> ItemTypesPaCodeToDataMap { get; private set; }
            public Dictionary<int, int> ItemTypesPaToRcIdMap { get; private set; }
            public Dictionary<string, int> ItemTaxesPaCodeToRcGroupIdMap { get; private set; }

            public async Task Initialize(string encryptedPantheonConnectionString, string rcConnectionString, int masterSiteId, int build, int revision,
                IEnumerable<tRA_SetItem_DestinationContract> paItems, RcApiClient apiClient, RcDataMappingRepository rcDataMappingManager, RcItemManager rcItemManager)
            {
                MeasurementUnitPaCodeToIdMap = (await apiClient.GetMeasurementUnitsMapByCodes(encryptedPantheonConnectionString, masterSiteId, build, revision, paItems.Select(i => i.tHE_SetItem_acUm).Distinct()))
                    .ToDictionary(m => m.Code.TrimEnd(), m => m.Id);
                MeasurementUnitPaToRcIdMap = await PaToRcIdMap(rcDataMappingManager, "tRA_SetUM", MeasurementUnitPaCodeToIdMap.Values);

                ItemCategoriesPaCodeToIdMap = (await apiClient.GetItemCategoriesMapByCodes(encryptedPantheonConnectionString, masterSiteId, build, revision, paItems.Select(i => i.tHE_SetItem_acClassif).Distinct()))
                    .ToDictionary(m => m.Code.TrimEnd(), m => m.Id);
                ItemCategoriesPaToRcIdMap = await PaToRcIdMap(rcDataMappingManager, "tRA_SetItemCateg", ItemCategoriesPaCodeToIdMap.Values);

                ItemTypesPaCodeToDataMap = (await apiClient.GetItemTypesByCodes(encryptedPantheonConnectionString, masterSiteId, build, revision, paItems.Select(i => i.tHE_SetItem_acSetOfItem).Distinct()))
                    .ToDictionary(t => t.acSetOfItem.TrimEnd());
                ItemTypesPaToRcIdMap = await PaToRcIdMap(rcDataMappingManager, "tRA_SetItemType", ItemTypesPaCodeToDataMap.Values.Select(t => t.anQId));

                ItemTaxesPaCodeToRcGroupIdMap = (await rcDataMappingManager.GetTaxesMapping(paItems.Select(i => i.acVatCode).Distinct(), null, null, true, false))
                    .ToDictionary(m => m.pantheon_code, m => m.tax_group_id);
            }
        }

        // RC invoices to Pantheon.
        public class RcInvoicesDependencies
        {
            public Dictionary<int, int> ProductRcToPaIdMap { get; private set; }
            public Dictionary<int, string> ProductRcIdToPaCodeMap { get; private set; }
            public Dictionary<int, int> SubjectsRcToPaIdMap { get; private set; }
            public Dictionary<int, string> SubjectsPaIdToCodeMap { get; private set; }
            public Dictionary<int, int> MeasurementUnitsRcToPaIdMap { get; private set; }
            public Dictionary<int, string> MeasurementUnitsRcIdToPaCodeMap { get; private set; }
            public Dictionary<int, string> ItemTaxesRcIdToPaCodeMap { get; private set; }
            public Dictionary<int, int> PaymentMethodsRcToPaIdMap { get; private set; }
            public Dictionary<int, string> PaymentMethodsRcIdToPaCodeMap { get; private set; }

            public async Task Initialize(string encryptedPantheonConnectionString, string rcConnectionString, int localSiteId, int masterSiteId, int build, int revision,
                RcApiClient apiClient, IEnumerable<tRA_Move_Sync> invoices, IEnumerable<tRA_MoveItem_Sync> invoiceItems, IEnumerable<tRA_MoveCash_Sync> invoicePayments)
            {
                var dataMapping = new RcDataMappingRepository(rcConnectionString, localSiteId, masterSiteId);

                ProductRcToPaIdMap = await RcToPaIdMap(dataMapping, "tRA_SetItem", invoiceItems.Select(i => i.RcProductId));
                ProductRcIdToPaCodeMap = RcIdToPaCodeMap(ProductRcToPaIdMap, (await apiClient.GetItemsByIds(encryptedPantheonConnectionString, masterSiteId, build, revision, ProductRcToPaIdMap.Values.Distinct()))
                    .ToDictionary(i => i.anQId, i => i.code.TrimEnd()));

                var subjectIds = invoices.Concat(invoices.Select(i => i.CancelledByInvoice).Where(i => i != null)).Where(i => i.RcSubjectId.HasValue).Select(i => i.RcSubjectId.Value);
                SubjectsRcToPaIdMap = await RcToPaIdMap(dataMapping, "tRA_SetSubj", subjectIds);
                SubjectsPaIdToCodeMap = (await apiClient.GetSubjectsByIds(encryptedPantheonConnectionString, masterSiteId, build, revision, SubjectsRcToPaIdMap.Values.Distinct()))
                    .ToDictionary(s => s.anQId, s => s.code.TrimEnd());

                MeasurementUnitsRcToPaIdMap = await RcToPaIdMap(dataMapping, "tRA_SetUM", invoiceItems.Select(i => i.RcMeasurementUnitId));
                MeasurementUnitsRcIdToPaCodeMap = RcIdToPaCodeMap(MeasurementUnitsRcToPaIdMap, (await apiClient.GetUnitsOfMeasureByIds(encryptedPantheonConnectionString, masterSiteId, build, revision, MeasurementUnitsRcToPaIdMap.Values.Distinct()))
                    .ToDictionary(u => u.anQId, u => u.code.TrimEnd()));

                ItemTaxesRcIdToPaCodeMap = (await dataMapping.GetTaxesMapping(null, null, invoiceItems.Select(i => i.RcTaxGroupId).Distinct(), true, false))
                    .ToDictionary(m => m.tax_group_id, m => m.pantheon_code);

                PaymentMethodsRcToPaIdMap = await RcToPaIdMap(dataMapping, "tRA_SetPayMet", invoicePayments.Select(p => p.RcPaymentTypeId));
                PaymentMethodsRcIdToPaCodeMap = RcIdToPaCodeMap(PaymentMethodsRcToPaIdMap, (await apiClient.GetPaymentMethodsByIds(encryptedPantheonConnectionString, masterSiteId, build, revision, PaymentMethodsRcToPaIdMap.Values.Distinct()))
                    .ToDictionary(p => p.anQId, p => p.code.TrimEnd()));
            }
        }

        private static async Task<Dictionary<int, int>> RcToPaIdMap(RcDataMappingRepository dataMapping, string tableName, IEnumerable<int> rcIds)
        {
            return (await dataMapping.GetDataMappingForTable(tableName, rcIds.Distinct().ToArray(), null)).ToDictionary(m => m.local_id, m => m.pantheon_id);
        }

        private static async Task<Dictionary<int, int>> PaToRcIdMap(RcDataMappingRepository dataMapping, string tableName, IEnumerable<int> paIds)
        {
            return (await dataMapping.GetDataMappingForTable(tableName, null, paIds.Distinct().ToArray())).ToDictionary(m => m.pantheon_id, m => m.local_id);
        }

        private static Dictionary<int, string> RcIdToPaCodeMap(Dictionary<int, int> rcToPaIdMap, Dictionary<int, string> paIdToCodeMap)
        {
            return rcToPaIdMap.Where(ids => paIdToCodeMap.ContainsKey(ids.Value)).ToDictionary(ids => ids.Key, ids => paIdToCodeMap[ids.Value]);
        }
    }
}
