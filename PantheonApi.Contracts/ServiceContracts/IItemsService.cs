/*
 * Declares the item catalogue contract for items, item categories, item types, measurement units
 * and taxes, plus a separate read of item parts. Each of those five entities has the same shape: a
 * read with its own request type that returns a WithDeletes wrapper, lookups by codes and by ids
 * that return tRA_ destination contracts, and a transfer that takes tHE_ contracts to insert and
 * to update under a dataLink string. Most of them also have an id/code lookup by codes and a
 * primary-key-change read. Every member is asynchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ServiceModel;
using PantheonApi.Contracts.DataContracts.ServiceMessages;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Contracts.DataContracts;

namespace PantheonApi.Contracts.ServiceContracts
{
	public interface IItemsService
	{
		/// <summary>
		/// Item parts come back as a plain sequence from their own request type, with no
		/// WithDeletes wrapper, unlike the other request-based reads here.
		/// </summary>
		Task<IEnumerable<tRA_SetProdSt_DestinationContract>> GetItemPartsAsync(GetItemPartsServiceRequest request);

		Task<tRA_TaxesWithDeletes_DestinationContract> GetTaxesAsync(GetTaxesServiceRequest request);

		Task<IEnumerable<tRA_SetTax_DestinationContract>> GetTaxesByCodesAsync(GetByCodeServiceRequest request);

		/// <summary>
		/// Each transfer takes its inserts and its updates as two separate sequences of tHE_
		/// contracts. These are a different type from the tRA_ contracts that the reads return, so
		/// read results cannot be passed straight back in.
		/// </summary>
		Task<DataTransferResponse> TransferTaxesAsync(string dataLink, IEnumerable<tHE_SetTax_DestinationContract> taxesToInsert, IEnumerable<tHE_SetTax_DestinationContract> taxesToUpdate);

		Task<tRA_CategoriesWithDeletes_DestinationContract> GetItemCategoriesAsync(GetItemCategoriesServiceRequest request);

		Task<IEnumerable<tRA_SetItemCateg_DestinationContract>> GetItemCategoriesByCodesAsync(GetByCodeServiceRequest request);

		Task<IEnumerable<tRA_SetItemCateg_DestinationContract>> GetItemCategoriesByIdsAsync(GetByIdsServiceRequest request);

        Task<PrimaryKeyStringChangesData> GetItemCategoryPrimaryKeyChanges(GetPrimaryKeyChangesRequest request);

		Task<DataTransferResponse> TransferItemCategoriesAsync(string dataLink, IEnumerable<tHE_SetItemCateg_DestinationContract> categoriesToInsert, IEnumerable<tHE_SetItemCateg_DestinationContract> categoriesToUpdate);

		Task<tRA_ItemTypesWithDeletes_DestinationContract> GetItemTypesAsync(GetItemTypesServiceRequest request);

		Task<IEnumerable<tRA_SetItemType_DestinationContract>> GetItemTypesByCodesAsync(GetByCodeServiceRequest request);

		Task<IEnumerable<tRA_SetItemType_DestinationContract>> GetItemTypesByIdsAsync(GetByIdsServiceRequest request);

		Task<DataTransferResponse> TransferItemTypesAsync(string dataLink, IEnumerable<tHE_SetItemType_DestinationContract> itemTypesToInsert, IEnumerable<tHE_SetItemType_DestinationContract> itemTypesToUpdate);

		Task<tRA_MeasurementUnitsWithDeletes_DestinationContract> GetMeasurementUnitsAsync(GetMeasurementUnitsServiceRequest request);

		Task<IEnumerable<tRA_SetUm_DestinationContract>> GetMeasurementUnitsByCodesAsync(GetByCodeServiceRequest request);

		Task<IEnumerable<tRA_SetUm_DestinationContract>> GetMeasurementUnitsByIdsAsync(GetByIdsServiceRequest request);

		Task<DataTransferResponse> TransferMeasurementUnitsAsync(string dataLink, IEnumerable<tHE_SetUm_DestinationContract> measuresToInsert, IEnumerable<tHE_SetUm_DestinationContract> measuresToUpdate);

		Task<tRA_ItemsWithDeletes_DestinationContract> GetItemsAsync(GetItemsServiceRequest request);

		Task<IEnumerable<tRA_SetItem_DestinationContract>> GetItemsByCodesAsync(GetByCodeServiceRequest request);

		Task<IEnumerable<tRA_SetItem_DestinationContract>> GetItemsByIdsAsync(GetByIdsServiceRequest request);

		Task<DataTransferResponse> TransferItemsAsync(string dataLink, IEnumerable<tHE_SetItem_DestinationContract> itemsToInsert, IEnumerable<tHE_SetItem_DestinationContract> itemsToUpdate);

		/// <summary>
		/// This name carries no entity, unlike the four IdCodeData methods after it, so the
		/// signature does not show which table it reads.
		/// </summary>
		Task<IEnumerable<RowIdCodeData>> GetIdCodeDataByCodesAsync(GetByCodeServiceRequest getByCodeRequest);

		Task<IEnumerable<RowIdCodeData>> GetMeasurementUnitsIdCodeDataByCodesAsync(GetByCodeServiceRequest getByCodeRequest);

		Task<IEnumerable<RowIdCodeData>> GetItemCategoriesIdCodeDataByCodesAsync(GetByCodeServiceRequest getByCodeRequest);

		Task<IEnumerable<RowIdCodeData>> GetTaxesIdCodeDataByCodesAsync(GetByCodeServiceRequest getByCodeRequest);

		Task<IEnumerable<RowIdCodeData>> GetItemTypesIdCodeDataByCodesAsync(GetByCodeServiceRequest getByCodeRequest);

        /// <summary>
        /// The primary-key-change reads for item categories, item types, measurement units and
        /// items all take GetPrimaryKeyChangesRequest and return PrimaryKeyStringChangesData, so
        /// one request type serves all four.
        /// </summary>
        Task<PrimaryKeyStringChangesData> GetItemTypePrimaryKeyChanges(GetPrimaryKeyChangesRequest getPkChangesRequest);

        Task<PrimaryKeyStringChangesData> GetMeasurementUnitPrimaryKeyChanges(GetPrimaryKeyChangesRequest getPkChangesRequest);

        Task<PrimaryKeyStringChangesData> GetItemPrimaryKeyChanges(GetPrimaryKeyChangesRequest getPkChangesRequest);

        Task<IEnumerable<tRA_SetTax_DestinationContract>> GetTaxesByIdsAsync(GetByIdsServiceRequest serviceRequest);
    }
}
