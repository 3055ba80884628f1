/*
 * Exposes the item-related sync endpoints over ASP.NET Web API, all as POST actions under
 * api/b{build}/r{revision}/Items. Each read action turns the route's build and revision into a
 * SystemVersion string with SystemVersionHelper, copies the body's DataLink into
 * EncryptedDestinationConnectionString, adds its own filter fields, and awaits one matching
 * IItemsService method, returning its result unchanged. The Transfer actions skip the request
 * object and pass DataLink and the insert and update lists straight to the service. Items, taxes,
 * item types, categories and measurement units each get a filtered listing, lookups by codes and
 * by ids, a code-to-id map and a transfer, alongside primary key change queries and an item parts
 * lookup.
 */
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Contracts.DataContracts.ServiceMessages;
using PantheonApi.Contracts.ServiceContracts;
using PantheonApi.Managers;
using PantheonApi.Services;
using PantheonApi.SyncApi.Filters;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Filters;

namespace PantheonApi.SyncApi.Controllers
{

    /// <summary>
    /// The authentication filter is declared on the class, so Web API runs it ahead of every action
    /// below. The RoutePrefix prepends "api" to each Route template, giving URLs such as
    /// api/b12/r3/Items/Get.
    /// </summary>
    [PantheonApiAuthenticationFilter]
    [RoutePrefix("api")]
    public class ItemsController : ApiController
    {
        /// <summary>
        /// Service that does all the data work; each action delegates to it and adds no logic of
        /// its own beyond building the request object.
        /// </summary>
        IItemsService _itemsService = null;

        /// <summary>
        /// Builds a concrete ItemsService directly rather than receiving one. Under Web API's
        /// default activator, which creates a controller per request, each request therefore works
        /// with its own service instance; changing the implementation means changing this line.
        /// </summary>
        public ItemsController()
        {
            _itemsService = new ItemsService();
        }

        /// <summary>
        /// Returns the parts of the listed items. The {build:int} and {revision:int} constraints
        /// match only integer segments, so api/b12/r3/Items/GetParts binds build 12 and revision 3,
        /// while api/bX/r3/Items/GetParts matches no route here.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetParts")]
        public async Task<IEnumerable<tRA_SetProdSt_DestinationContract>> GetItemPartsAsync(int build, int revision, ApiItemPartsFilterRequest request)
        {
            var serviceRequest = new GetItemPartsServiceRequest();
            // The same formatting of build and revision is repeated in each read action; the
            // service receives only the formatted string, not the two integers.
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            // request is read without a null check, so a POST whose body binds to null fails here
            // with a NullReferenceException before the service is called. The same holds for every
            // action in this controller.
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            // ItemCodes is passed as is; how an empty or null list is handled is left to the
            // service.
            serviceRequest.ItemCodes = request.ItemCodes;

            // Exceptions thrown by the service are not caught here, so they propagate out of the
            // action to Web API's own error handling.
            var response = await _itemsService.GetItemPartsAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Paged, date-bounded listing of taxes whose result type carries deletions alongside
        /// current rows. ApiSyncFilterRequest supplies From, To, Skip and Take, which are forwarded
        /// unchanged.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetTaxes")]
        public async Task<tRA_TaxesWithDeletes_DestinationContract> GetTaxesAsync(int build, int revision, ApiSyncFilterRequest request)
        {
            var serviceRequest = new GetTaxesServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.From = request.From;
            serviceRequest.To = request.To;
            serviceRequest.Skip = request.Skip;
            serviceRequest.Take = request.Take;
            // IncludeDeleted is nullable in the API request but not in the service request. An
            // omitted value becomes false, so deleted rows are asked for only when the caller
            // sends true: null gives false, true gives true, false gives false.
            serviceRequest.IncludeDeleted = request.IncludeDeleted.HasValue ? request.IncludeDeleted.Value : false;

            var response = await _itemsService.GetTaxesAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Fetches full tax records for a set of codes; GetTaxesMapByCodes below takes the same
        /// request but asks the service for RowIdCodeData pairs instead.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetTaxesByCodes")]
        public async Task<IEnumerable<tRA_SetTax_DestinationContract>> GetTaxesByCodesAsync(int build, int revision, ApiCodesRequest request)
        {
            // GetByCodeServiceRequest is shared by every code lookup and code map in this
            // controller; which entity is queried depends only on the service method that receives
            // it.
            var serviceRequest = new GetByCodeServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Codes = request.Codes;

            var response = await _itemsService.GetTaxesByCodesAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Returns id-and-code pairs for the given tax codes, letting a caller translate codes into
        /// row ids without loading full tax records.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetTaxesMapByCodes")]
        public async Task<IEnumerable<RowIdCodeData>> GetTaxesMapByCodesAsync(int build, int revision, ApiCodesRequest request)
        {
            var serviceRequest = new GetByCodeServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Codes = request.Codes;

            var response = await _itemsService.GetTaxesIdCodeDataByCodesAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Same lookup as GetTaxesByCodes but keyed by row ids.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetTaxesByIds")]
        public async Task<IEnumerable<tRA_SetTax_DestinationContract>> GetTaxesByIdsAsync(int build, int revision, ApiIdsRequest request)
        {
            // GetByIdsServiceRequest is likewise shared by every by-ids lookup, with the entity
            // chosen by the service method called.
            var serviceRequest = new GetByIdsServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Ids = request.Ids;

            var response = await _itemsService.GetTaxesByIdsAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Writes taxes to the destination. Inserts and updates travel as two separate lists, and
        /// the service reports the outcome in a DataTransferResponse.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/TransferTaxes")]
        public async Task<DataTransferResponse> TransferTaxesAsync(int build, int revision, TransferTaxesRequest request)
        {
            // Unlike the read actions, no service request object is built: build and revision are
            // bound from the route but not passed on, and DataLink goes to the service directly as
            // the first argument.
            var syncResult = await _itemsService.TransferTaxesAsync(request.DataLink, request.TaxesToInsert, request.TaxesToUpdate);

            return syncResult;
        }

        /// <summary>
        /// Paged listing of item types with the same From, To, Skip, Take and IncludeDeleted
        /// handling as GetTaxes.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetItemTypes")]
        public async Task<tRA_ItemTypesWithDeletes_DestinationContract> GetItemTypesAsync(int build, int revision, ApiSyncFilterRequest request)
        {
            var serviceRequest = new GetItemTypesServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.From = request.From;
            serviceRequest.To = request.To;
            serviceRequest.Skip = request.Skip;
            serviceRequest.Take = request.Take;
            // A null IncludeDeleted collapses to false here, as in the other listings.
            serviceRequest.IncludeDeleted = request.IncludeDeleted.HasValue ? request.IncludeDeleted.Value : false;

            var response = await _itemsService.GetItemTypesAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Full item type records for the supplied codes.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetItemTypesByCodes")]
        public async Task<IEnumerable<tRA_SetItemType_DestinationContract>> GetItemTypesByCodesAsync(int build, int revision, ApiCodesRequest request)
        {
            var serviceRequest = new GetByCodeServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Codes = request.Codes;

            var response = await _itemsService.GetItemTypesByCodesAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Item type records for the supplied row ids.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetItemTypesByIds")]
        public async Task<IEnumerable<tRA_SetItemType_DestinationContract>> GetItemTypesByIdsAsync(int build, int revision, ApiIdsRequest request)
        {
            var serviceRequest = new GetByIdsServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Ids = request.Ids;

            var response = await _itemsService.GetItemTypesByIdsAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Code-to-id map for item types, returned as RowIdCodeData rather than full records.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetItemTypesMapByCodes")]
        public async Task<IEnumerable<RowIdCodeData>> GetItemTypesMapByCodesAsync(int build, int revision, ApiCodesRequest request)
        {
            var serviceRequest = new GetByCodeServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Codes = request.Codes;

            var response = await _itemsService.GetItemTypesIdCodeDataByCodesAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Sends item type inserts and updates to the service; as with the other transfers, build
        /// and revision take part only in route matching.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/TransferItemTypes")]
        public async Task<DataTransferResponse> TransferItemTypesAsync(int build, int revision, TransferItemTypesRequest request)
        {
            var syncResult = await _itemsService.TransferItemTypesAsync(request.DataLink, request.ItemTypesToInsert, request.ItemTypesToUpdate);

            return syncResult;
        }

        /// <summary>
        /// Paged listing of item categories, built the same way as the other sync listings.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetItemCategories")]
        public async Task<tRA_CategoriesWithDeletes_DestinationContract> GetItemCategoriesAsync(int build, int revision, ApiSyncFilterRequest request)
        {
            var serviceRequest = new GetItemCategoriesServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.From = request.From;
            serviceRequest.To = request.To;
            serviceRequest.Skip = request.Skip;
            serviceRequest.Take = request.Take;
            serviceRequest.IncludeDeleted = request.IncludeDeleted.HasValue ? request.IncludeDeleted.Value : false;

            var response = await _itemsService.GetItemCategoriesAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Category records selected by code.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetItemCategoriesByCodes")]
        public async Task<IEnumerable<tRA_SetItemCateg_DestinationContract>> GetItemCategoriesByCodesAsync(int build, int revision, ApiCodesRequest request)
        {
            var serviceRequest = new GetByCodeServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Codes = request.Codes;

            var response = await _itemsService.GetItemCategoriesByCodesAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Category records selected by row id.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetItemCategoriesByIds")]
        public async Task<IEnumerable<tRA_SetItemCateg_DestinationContract>> GetItemCategoriesByIdsAsync(int build, int revision, ApiIdsRequest request)
        {
            var serviceRequest = new GetByIdsServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Ids = request.Ids;

            var response = await _itemsService.GetItemCategoriesByIdsAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Code-to-id map for categories.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetItemCategoriesMapByCodes")]
        public async Task<IEnumerable<RowIdCodeData>> GetItemCategoriesMapByCodesAsync(int build, int revision, ApiCodesRequest request)
        {
            var serviceRequest = new GetByCodeServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Codes = request.Codes;

            var response = await _itemsService.GetItemCategoriesIdCodeDataByCodesAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Queries category primary key changes between From and To. ApiPrimaryKeyChangesRequest
        /// carries no paging or IncludeDeleted, so only the range and the DataLink value are
        /// forwarded, and the result is a PrimaryKeyStringChangesData.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetItemCategoryPrimaryKeyChanges")]
        public async Task<PrimaryKeyStringChangesData> GetItemCategoryPrimaryKeyChangesAsync(int build, int revision, ApiPrimaryKeyChangesRequest request)
        {
            var serviceRequest = new GetPrimaryKeyChangesRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.From = request.From;
            serviceRequest.To = request.To;

            var response = await _itemsService.GetItemCategoryPrimaryKeyChanges(serviceRequest);

            return response;
        }

        /// <summary>
        /// Same primary key change query for item types; only the service method called differs.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetItemTypePrimaryKeyChanges")]
        public async Task<PrimaryKeyStringChangesData> GetItemTypePrimaryKeyChangesAsync(int build, int revision, ApiPrimaryKeyChangesRequest request)
        {
            var serviceRequest = new GetPrimaryKeyChangesRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.From = request.From;
            serviceRequest.To = request.To;

            var response = await _itemsService.GetItemTypePrimaryKeyChanges(serviceRequest);

            return response;
        }

        /// <summary>
        /// Primary key change query for measurement units.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetMeasurementUnitPrimaryKeyChanges")]
        public async Task<PrimaryKeyStringChangesData> GetMeasurementUnitPrimaryKeyChangesAsync(int build, int revision, ApiPrimaryKeyChangesRequest request)
        {
            var serviceRequest = new GetPrimaryKeyChangesRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.From = request.From;
            serviceRequest.To = request.To;

            var response = await _itemsService.GetMeasurementUnitPrimaryKeyChanges(serviceRequest);

            return response;
        }

        /// <summary>
        /// Primary key change query for items themselves. The route is Items/GetPrimaryKeyChanges
        /// while the method is GetItemPrimaryKeyChangesAsync, so clients address it by the route,
        /// not by the method name.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetPrimaryKeyChanges")]
        public async Task<PrimaryKeyStringChangesData> GetItemPrimaryKeyChangesAsync(int build, int revision, ApiPrimaryKeyChangesRequest request)
        {
            var serviceRequest = new GetPrimaryKeyChangesRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.From = request.From;
            serviceRequest.To = request.To;

            var response = await _itemsService.GetItemPrimaryKeyChanges(serviceRequest);

            return response;
        }

        /// <summary>
        /// Transfers item categories, with inserts and updates taken as separate lists from
        /// TransferItemCategoriesRequest.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/TransferItemCategories")]
        public async Task<DataTransferResponse> TransferItemCategoriesAsync(int build, int revision, TransferItemCategoriesRequest request)
        {
            var syncResult = await _itemsService.TransferItemCategoriesAsync(request.DataLink, request.ItemCategoriesToInsert, request.ItemCategoriesToUpdate);

            return syncResult;
        }

        /// <summary>
        /// Paged listing of measurement units.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetMeasurementUnits")]
        public async Task<tRA_MeasurementUnitsWithDeletes_DestinationContract> GetMeasurementUnitsAsync(int build, int revision, ApiSyncFilterRequest request)
        {
            var serviceRequest = new GetMeasurementUnitsServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.From = request.From;
            serviceRequest.To = request.To;
            serviceRequest.Skip = request.Skip;
            serviceRequest.Take = request.Take;
            serviceRequest.IncludeDeleted = request.IncludeDeleted.HasValue ? request.IncludeDeleted.Value : false;

            var response = await _itemsService.GetMeasurementUnitsAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Measurement unit records by code.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetMeasurementUnitsByCodes")]
        public async Task<IEnumerable<tRA_SetUm_DestinationContract>> GetMeasurementUnitsByCodesAsync(int build, int revision, ApiCodesRequest request)
        {
            var serviceRequest = new GetByCodeServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Codes = request.Codes;

            var response = await _itemsService.GetMeasurementUnitsByCodesAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Measurement unit records by row id.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetMeasurementUnitsByIds")]
        public async Task<IEnumerable<tRA_SetUm_DestinationContract>> GetMeasurementUnitsByIdsAsync(int build, int revision, ApiIdsRequest request)
        {
            var serviceRequest = new GetByIdsServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Ids = request.Ids;

            var response = await _itemsService.GetMeasurementUnitsByIdsAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Code-to-id map for measurement units.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetMeasurementUnitsMapByCodes")]
        public async Task<IEnumerable<RowIdCodeData>> GetMeasurementUnitsMapByCodesAsync(int build, int revision, ApiCodesRequest request)
        {
            var serviceRequest = new GetByCodeServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Codes = request.Codes;

            var response = await _itemsService.GetMeasurementUnitsIdCodeDataByCodesAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Sends measurement unit inserts and updates to the service.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/TransferMeasurementUnits")]
        public async Task<DataTransferResponse> TransferMeasurementUnitsAsync(int build, int revision, TransferMeasurementUnitsRequest request)
        {
            var syncResult = await _itemsService.TransferMeasurementUnitsAsync(request.DataLink, request.MeasurementUnitsToInsert, request.MeasurementUnitsToUpdate);

            return syncResult;
        }

        /// <summary>
        /// Paged listing of items themselves; the route is simply Items/Get.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/Get")]
        public async Task<tRA_ItemsWithDeletes_DestinationContract> GetAsync(int build, int revision, ApiSyncFilterRequest request)
        {
            var serviceRequest = new GetItemsServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.From = request.From;
            serviceRequest.To = request.To;
            serviceRequest.Skip = request.Skip;
            serviceRequest.Take = request.Take;
            // Same IncludeDeleted defaulting as the other listings.
            serviceRequest.IncludeDeleted = request.IncludeDeleted.HasValue ? request.IncludeDeleted.Value : false;

            var response = await _itemsService.GetItemsAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Item records for the supplied codes.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetByCodes")]
        public async Task<IEnumerable<tRA_SetItem_DestinationContract>> GetByCodesAsync(int build, int revision, ApiCodesRequest request)
        {
            var serviceRequest = new GetByCodeServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Codes = request.Codes;

            var response = await _itemsService.GetItemsByCodesAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Item records for the supplied ids.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetByIds")]
        public async Task<IEnumerable<tRA_SetItem_DestinationContract>> GetByIdsAsync(int build, int revision, ApiIdsRequest request)
        {
            var serviceRequest = new GetByIdsServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Ids = request.Ids;

            var response = await _itemsService.GetItemsByIdsAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Code-to-id map for items, served by GetIdCodeDataByCodesAsync.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/GetMapByCodes")]
        public async Task<IEnumerable<RowIdCodeData>> GetMapByCodesAsync(int build, int revision, ApiCodesRequest request)
        {
            var serviceRequest = new GetByCodeServiceRequest();
            serviceRequest.SystemVersion = SystemVersionHelper.GetFormattedValue(build, revision);
            serviceRequest.EncryptedDestinationConnectionString = request.DataLink;
            serviceRequest.Codes = request.Codes;

            var response = await _itemsService.GetIdCodeDataByCodesAsync(serviceRequest);

            return response;
        }

        /// <summary>
        /// Transfers items through route Items/Transfer, with inserts and updates as separate
        /// lists.
        /// </summary>
        [HttpPost]
        [Route("b{build:int}/r{revision:int}/Items/Transfer")]
        public async Task<DataTransferResponse> TransferAsync(int build, int revision, TransferItemsRequest request)
        {
            var syncResult = await _itemsService.TransferItemsAsync(request.DataLink, request.ItemsToInsert, request.ItemsToUpdate);

            return syncResult;
        }
    }
}
