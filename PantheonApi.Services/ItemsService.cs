using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Contracts.DataContracts.ServiceMessages;
using PantheonApi.Contracts.ServiceContracts;
using PantheonApi.Managers.Pantheon;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PantheonApi.Services
{
    public class ItemsService : IItemsService
    {
        private readonly ItemManager _itemsManager;

        public ItemsService()
        {
            _itemsManager = new ItemManager();
        }

        public Task<IEnumerable<tRA_SetProdSt_DestinationContract>> GetItemPartsAsync(GetItemPartsServiceRequest request)
        {
            return _itemsManager.GetItemPartsByItemCodesAsync(request.EncryptedDestinationConnectionString, request.ItemCodes);
        }

        public Task<tRA_TaxesWithDeletes_DestinationContract> GetTaxesAsync(GetTaxesServiceRequest request)
        {
            return _itemsManager.GetTaxesAsync(request.EncryptedDestinationConnectionString, request.From, request.To, request.Skip, request.Take, request.IncludeDeleted);
        }

        public Task<IEnumerable<tRA_SetTax_DestinationContract>> GetTaxesByCodesAsync(GetByCodeServiceRequest request)
        {
            return _itemsManager.GetTaxesByCodesAsync(request.EncryptedDestinationConnectionString, request.Codes);
        }

        public Task<DataTransferResponse> TransferTaxesAsync(string dataLink, IEnumerable<tHE_SetTax_DestinationContract> taxesToInsert, IEnumerable<tHE_SetTax_DestinationContract> taxesToUpdate)
        {
            return _itemsManager.TransferTaxesAsync(dataLink, taxesToInsert, taxesToUpdate);
        }

        public Task<IEnumerable<tRA_SetTax_DestinationContract>> GetTaxesByIdsAsync(GetByIdsServiceRequest request)
        {
            return _itemsManager.GetTaxesByIdsAsync(request.EncryptedDestinationConnectionString, request.Ids);
        }

        public Task<tRA_CategoriesWithDeletes_DestinationContract> GetItemCategoriesAsync(GetItemCategoriesServiceRequest request)
        {
            return _itemsManager.GetItemCategoriesAsync(request.EncryptedDestinationConnectionString, request.From, request.To, request.Skip, request.Take);
        }

        public Task<IEnumerable<tRA_SetItemCateg_DestinationContract>> GetItemCategoriesByCodesAsync(GetByCodeServiceRequest request)
        {
            return _itemsManager.GetItemCategoriesByCodesAsync(request.EncryptedDestinationConnectionString, request.Codes);
        }

        public Task<IEnumerable<tRA_SetItemCateg_DestinationContract>> GetItemCategoriesByIdsAsync(GetByIdsServiceRequest request)
        {
            return _itemsManager.GetItemCategoriesByIdsAsync(request.EncryptedDestinationConnectionString, request.Ids);
        }

        public Task<DataTransferResponse> TransferItemCategoriesAsync(string dataLink, IEnumerable<tHE_SetItemCateg_DestinationContract> categoriesToInsert, IEnumerable<tHE_SetItemCateg_DestinationContract> categoriesToUpdate)
        {
            return _itemsManager.TransferItemCategoriesAsync(dataLink, categoriesToInsert, categoriesToUpdate);
        }

        public Task<tRA_ItemTypesWithDeletes_DestinationContract> GetItemTypesAsync(GetItemTypesServiceRequest request)
        {
            return _itemsManager.GetItemTypesAsync(request.EncryptedDestinationConnectionString, request.From, request.To, request.Skip, request.Take);
        }

        public Task<IEnumerable<tRA_SetItemType_DestinationContract>> GetItemTypesByCodesAsync(GetByCodeServiceRequest request)
        {
            return _itemsManager.GetItemTypesByCodesAsync(request.EncryptedDestinationConnectionString, request.Codes);
        }

        public Task<DataTransferResponse> TransferItemTypesAsync(string dataLink, IEnumerable<tHE_SetItemType_DestinationContract> itemTypesToInsert, IEnumerable<tHE_SetItemType_DestinationContract> itemTypesToUpdate)
        {
            return _itemsManager.TransferItemTypesAsync(dataLink, itemTypesToInsert, itemTypesToUpdate);
        }

        public Task<tRA_MeasurementUnitsWithDeletes_DestinationContract> GetMeasurementUnitsAsync(GetMeasurementUnitsServiceRequest request)
        {
            return _itemsManager.GetMeasurementUnitsAsync(request.EncryptedDestinationConnectionString, request.From, request.To, request.Skip, request.Take);
        }

        public Task<IEnumerable<tRA_SetUm_DestinationContract>> GetMeasurementUnitsByCodesAsync(GetByCodeServiceRequest request)
        {
            return _itemsManager.GetMeasurementUnitsByCodesAsync(request.EncryptedDestinationConnectionString, request.Codes);
        }

        public Task<DataTransferResponse> TransferMeasurementUnitsAsync(string dataLink, IEnumerable<tHE_SetUm_DestinationContract> measuresToInsert, IEnumerable<tHE_SetUm_DestinationContract> measuresToUpdate)
        {
            return _itemsManager.TransferMeasurementUnitsAsync(dataLink, measuresToInsert, measuresToUpdate);
        }

        public Task<tRA_ItemsWithDeletes_DestinationContract> GetItemsAsync(GetItemsServiceRequest request)
        {
            return _itemsManager.GetItemsAsync(request.EncryptedDestinationConnectionString, request.From, request.To, request.Skip, request.Take, request.IncludeDeleted);
        }

        public Task<IEnumerable<tRA_SetItem_DestinationContract>> GetItemsByCodesAsync(GetByCodeServiceRequest request)
        {
            return _itemsManager.GetItemsByCodesAsync(request.EncryptedDestinationConnectionString, request.Codes);
        }

        public Task<DataTransferResponse> TransferItemsAsync(string dataLink, IEnumerable<tHE_SetItem_DestinationContract> itemsToInsert, IEnumerable<tHE_SetItem_DestinationContract> itemsToUpdate)
        {
            return _itemsManager.TransferItemsAsync(dataLink, itemsToInsert, itemsToUpdate);
        }

        public Task<PrimaryKeyStringChangesData> GetItemCategoryPrimaryKeyChanges(GetPrimaryKeyChangesRequest request)
        {
            return _itemsManager.GetItemCategoryPrimaryKeyChanges(request.EncryptedDestinationConnectionString, request.From, request.To);
        }

        public Task<PrimaryKeyStringChangesData> GetItemTypePrimaryKeyChanges(GetPrimaryKeyChangesRequest request)
        {
            return _itemsManager.GetItemTypePrimaryKeyChanges(request.EncryptedDestinationConnectionString, request.From, request.To);
        }

        public Task<PrimaryKeyStringChangesData> GetMeasurementUnitPrimaryKeyChanges(GetPrimaryKeyChangesRequest request)
        {
            return _itemsManager.GetMeasurementUnitPrimaryKeyChanges(request.EncryptedDestinationConnectionString, request.From, request.To);
        }

        public Task<PrimaryKeyStringChangesData> GetItemPrimaryKeyChanges(GetPrimaryKeyChangesRequest request)
        {
            return _itemsManager.GetItemPrimaryKeyChanges(request.EncryptedDestinationConnectionString, request.From, request.To);
        }

        public Task<IEnumerable<RowIdCodeData>> GetIdCodeDataByCodesAsync(GetByCodeServiceRequest getByCodeRequest)
        {
            return _itemsManager.GetIdCodeDataByCodesAsync(getByCodeRequest.EncryptedDestinationConnectionString, getByCodeRequest.Codes);
        }

        public Task<IEnumerable<RowIdCodeData>> GetMeasurementUnitsIdCodeDataByCodesAsync(GetByCodeServiceRequest getByCodeRequest)
        {
            return _itemsManager.GetMeasurementUnitsIdCodeDataByCodesAsync(
                getByCodeRequest.EncryptedDestinationConnectionString,
                getByCodeRequest.Codes);
        }

        public Task<IEnumerable<RowIdCodeData>> GetItemCategoriesIdCodeDataByCodesAsync(GetByCodeServiceRequest getByCodeRequest)
        {
            return _itemsManager.GetItemCategoriesIdCodeDataByCodesAsync(
                getByCodeRequest.EncryptedDestinationConnectionString,
                getByCodeRequest.Codes);
        }

        public Task<IEnumerable<RowIdCodeData>> GetItemTypesIdCodeDataByCodesAsync(GetByCodeServiceRequest getByCodeRequest)
        {
            return _itemsManager.GetItemTypesIdCodeDataByCodesAsync(
                getByCodeRequest.EncryptedDestinationConnectionString,
                getByCodeRequest.Codes);
        }

        public Task<IEnumerable<tRA_SetItemType_DestinationContract>> GetItemTypesByIdsAsync(GetByIdsServiceRequest request)
        {
            return _itemsManager.GetItemTypesByIdsAsync(request.EncryptedDestinationConnectionString, request.Ids);
        }

        public Task<IEnumerable<tRA_SetUm_DestinationContract>> GetMeasurementUnitsByIdsAsync(GetByIdsServiceRequest request)
        {
            return _itemsManager.GetMeasurementUnitsByIdsAsync(request.EncryptedDestinationConnectionString, request.Ids);
        }

        public Task<IEnumerable<tRA_SetItem_DestinationContract>> GetItemsByIdsAsync(GetByIdsServiceRequest request)
        {
            return _itemsManager.GetItemsByIdsAsync(request.EncryptedDestinationConnectionString, request.Ids);
        }

        public Task<IEnumerable<RowIdCodeData>> GetTaxesIdCodeDataByCodesAsync(GetByCodeServiceRequest getByCodeRequest)
        {
            return _itemsManager.GetTaxesIdCodeDataByCodesAsync(getByCodeRequest.EncryptedDestinationConnectionString, getByCodeRequest.Codes);
        }
    }
}
