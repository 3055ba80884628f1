/*
 * Wraps calls to one remote synchronization service. Each public method puts its arguments into a
 * typed request, picks a synchronization concept name and an action string, and passes these to
 * the inherited GetData with masterSiteId, build and revision. It returns that task as is. The
 * methods come in five shapes: date-window reads with paging, lookups by codes, lookups by ids,
 * key-change reads over a required window, and transfers that carry insert and update lists
 * together. No state is kept between calls, so they may run in any order.
 */
namespace PantheonApi.RaClientServices
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	using PantheonApi.Contracts.DataContracts;
	using PantheonApi.Contracts.DataContracts.ApiContracts;
	using PantheonApi.Contracts.DataContracts.Pantheon;
	using PantheonApi.Contracts.DataContracts.RC;

	using PantheonApi.Common;
	using PantheonSync.ApiHttpClient;

	/// <summary>
	/// Has no fields of its own; all it needs per call arrives as arguments. The concept and action
	/// pair, together with the request and reply types, is all that separates one method's call
	/// from another's when it reaches GetData.
	/// </summary>
	public class RcApiClient : ApiClientBase
	{
		/// <summary>
		/// Adds nothing; C# calls the base class's parameterless constructor implicitly here.
		/// </summary>
		public RcApiClient() { }

		#region Taxes
		/// <summary>
		/// Reads taxes within an optional date window, with optional skip and take paging. Null
		/// bounds and null paging values are copied onto the request as null, not replaced with
		/// defaults. The reply is a with-deletes contract, and includeDeleted defaults to false, so
		/// callers must opt in to get deleted rows.
		/// </summary>
		public Task<tRA_TaxesWithDeletes_DestinationContract> GetTaxes(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			DateTime? from = null,
			DateTime? to = null,
			int? skip = null,
			int? take = null,
			bool includeDeleted = false)
		{
			// Taxes use the Items concept, not a concept of their own. Item types, categories,
			// units, items and item parts share that concept too, so only the action string tells
			// this call apart from theirs.
			var syncConcept = SynchronizationConcepts.Items.Name;
			// nameof ties the action to the method name, so renaming GetTaxes also changes the
			// action text that GetData receives.
			var action = nameof(GetTaxes);

			// DataLink carries the connection string still encrypted. Nothing here decrypts or
			// checks it, so a null or empty value is passed on as given.
			var request = new ApiSyncFilterRequest
			{
				DataLink = encryptedDestinationConnectionString,
				From = from,
				To = to,
				Skip = skip,
				Take = take,
				IncludeDeleted = includeDeleted
			};

			// The generic arguments pick the request and reply types given to GetData. The reply
			// type must match the declared return type, because the task is returned without
			// conversion.
			return GetData<ApiSyncFilterRequest, tRA_TaxesWithDeletes_DestinationContract>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Fetches full tax records for the given codes. The codes are assigned to the request
		/// without any check, so null, empty or duplicate codes reach GetData unchanged.
		/// </summary>
		public Task<IEnumerable<tRA_SetTax_DestinationContract>> GetTaxesByCodes(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			IEnumerable<string> codes)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			// nameof again, so the action is the exact text GetTaxesByCodes.
			var action = nameof(GetTaxesByCodes);

			var request = new ApiCodesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Codes = codes
			};

			return GetData<ApiCodesRequest, IEnumerable<tRA_SetTax_DestinationContract>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Uses the same request shape as GetTaxesByCodes, but asks for RowIdCodeData instead of
		/// full tax records. Only the action name and the reply type differ.
		/// </summary>
		public Task<IEnumerable<RowIdCodeData>> GetTaxesMapByCodes(
				string encryptedDestinationConnectionString,
				int masterSiteId,
				int build,
				int revision,
				IEnumerable<string> codes)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = nameof(GetTaxesMapByCodes);

			var request = new ApiCodesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Codes = codes
			};

			return GetData<ApiCodesRequest, IEnumerable<RowIdCodeData>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Looks taxes up by integer ids with ApiIdsRequest instead of codes. As with the code
		/// lookups, the ids are passed through unchecked.
		/// </summary>
		public Task<IEnumerable<tRA_SetTax_DestinationContract>> GetTaxesByIds(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			IEnumerable<int> ids)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = nameof(GetTaxesByIds);

			var request = new ApiIdsRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Ids = ids
			};

			return GetData<ApiIdsRequest, IEnumerable<tRA_SetTax_DestinationContract>>(request, masterSiteId, build, revision, syncConcept, action);
		}
		#endregion

		#region Stock
		/// <summary>
		/// Reads stock under its own Stock concept. Its action is the generic "Get", which the
		/// payment method, subject and item reads also use; only the concept tells them apart.
		/// Unlike the other date-window reads, it takes no includeDeleted and returns a plain
		/// sequence, not a with-deletes contract.
		/// </summary>
		public Task<IEnumerable<tRA_Stock_DestinationContract>> GetStock(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			DateTime? from = null,
			DateTime? to = null,
			int? skip = null,
			int? take = null)
		{
			var syncConcept = SynchronizationConcepts.Stock.Name;
			// The action is a literal, so renaming GetStock does not change what is sent.
			var action = "Get";

			// IncludeDeleted is never assigned here, so the request keeps the default that
			// ApiSyncFilterRequest gives it.
			var request = new ApiSyncFilterRequest
			{
				DataLink = encryptedDestinationConnectionString,
				From = from,
				To = to,
				Skip = skip,
				Take = take
			};

			return GetData<ApiSyncFilterRequest, IEnumerable<tRA_Stock_DestinationContract>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Fetches part rows for the listed item codes under the Items concept with the action
		/// "GetParts". It takes a List, not an IEnumerable, and uses its own request type whose
		/// property is ItemCodes, not Codes.
		/// </summary>
		public Task<IEnumerable<tRA_SetProdSt_DestinationContract>> GetItemParts(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			List<string> itemCodes)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "GetParts";

			var request = new ApiItemPartsFilterRequest
			{
				DataLink = encryptedDestinationConnectionString,
				ItemCodes = itemCodes,
			};

			return GetData<ApiItemPartsFilterRequest, IEnumerable<tRA_SetProdSt_DestinationContract>>(request, masterSiteId, build, revision, syncConcept, action);
		}
		#endregion

		/// <summary>
		/// Sends a batch of invoices under the Invoices concept with the action "Transfer" and
		/// returns the DataTransferResponse that GetData yields. The batch is neither split nor
		/// counted here, so one call carries whatever size the caller passes.
		/// </summary>
		public Task<DataTransferResponse> TransferInvoices(
			string encryptedDestinationConnectionString,
			int masterSiteId, int build,
			int revision,
			IEnumerable<Rc_tRA_Move> invoices)
		{
			var syncConcept = SynchronizationConcepts.Invoices.Name;
			var action = "Transfer";

			var request = new TransferInvoicesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Invoices = invoices
			};
			return GetData<TransferInvoicesRequest, DataTransferResponse>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Has the same shape as TransferInvoices, for cash registers under their own concept. Its
		/// shared action "Transfer" is told apart only by the concept name.
		/// </summary>
		public Task<DataTransferResponse> TransferCashRegisters(
			string encryptedDestinationConnectionString,
			int masterSiteId, int build,
			int revision,
			IEnumerable<Rc_tRA_CashReg> cashRegisters)
		{
			var syncConcept = SynchronizationConcepts.CashRegisters.Name;
			var action = "Transfer";

			var request = new TransferCashRegistersRequest
			{
				DataLink = encryptedDestinationConnectionString,
				CashRegisters = cashRegisters
			};
			return GetData<TransferCashRegistersRequest, DataTransferResponse>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Sends taxes to insert and taxes to update in one request, under the Items concept with
		/// the action "TransferTaxes". The two lists are assigned separately and never compared, so
		/// a record present in both is sent once in each.
		/// </summary>
		public Task<DataTransferResponse> TransferRcTaxes(string encryptedDestinationConnectionString,
			int masterSiteId, int build,
			int revision,
			List<tHE_SetTax_DestinationContract> pantheonTaxesToInsert,
			List<tHE_SetTax_DestinationContract> pantheonTaxesToUpdate)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "TransferTaxes";
			var request = new TransferTaxesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				TaxesToInsert = pantheonTaxesToInsert,
				TaxesToUpdate = pantheonTaxesToUpdate
			};
			return GetData<TransferTaxesRequest, DataTransferResponse>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Has the same filter shape as GetTaxes, for item types. It is the only method here
		/// declared async. The result is the same, but any exception GetData throws before
		/// returning its task ends up on the returned task instead of reaching the caller directly.
		/// </summary>
		public async Task<tRA_ItemTypesWithDeletes_DestinationContract> GetItemTypes(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			DateTime? from = null,
			DateTime? to = null,
			int? skip = null,
			int? take = null,
			bool includeDeleted = false)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			// The action is the exact text GetItemTypes, taken from the method name.
			var action = nameof(GetItemTypes);

			var request = new ApiSyncFilterRequest
			{
				DataLink = encryptedDestinationConnectionString,
				From = from,
				To = to,
				Skip = skip,
				Take = take,
				IncludeDeleted = includeDeleted
			};

			var response = await GetData<ApiSyncFilterRequest, tRA_ItemTypesWithDeletes_DestinationContract>(
				request,
				masterSiteId,
				build,
				revision,
				syncConcept,
				action);

			return response;
		}

		/// <summary>
		/// Fetches full item type records by code under the Items concept, with an action taken
		/// from the method name.
		/// </summary>
		public Task<IEnumerable<tRA_SetItemType_DestinationContract>> GetItemTypesByCodes(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			IEnumerable<string> codes)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = nameof(GetItemTypesByCodes);

			var request = new ApiCodesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Codes = codes
			};

			return GetData<ApiCodesRequest, IEnumerable<tRA_SetItemType_DestinationContract>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Fetches item type records by integer id, passing the ids through unchecked.
		/// </summary>
		public Task<IEnumerable<tRA_SetItemType_DestinationContract>> GetItemTypesByIds(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			IEnumerable<int> ids)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = nameof(GetItemTypesByIds);

			var request = new ApiIdsRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Ids = ids
			};

			return GetData<ApiIdsRequest, IEnumerable<tRA_SetItemType_DestinationContract>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Returns RowIdCodeData for item type codes instead of full records. The action comes from
		/// nameof, so a rename changes it.
		/// </summary>
		public Task<IEnumerable<RowIdCodeData>> GetItemTypesMapByCodes(
				string encryptedDestinationConnectionString,
				int masterSiteId,
				int build,
				int revision,
				IEnumerable<string> codes)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = nameof(GetItemTypesMapByCodes);

			var request = new ApiCodesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Codes = codes
			};

			return GetData<ApiCodesRequest, IEnumerable<RowIdCodeData>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Asks for item type key changes between from and to. Both bounds are required here,
		/// unlike the nullable bounds of the filtered reads. The literal action
		/// "GetItemTypePrimaryKeyChanges" leaves out the word String that is in the method name, so
		/// it cannot be replaced with nameof without changing what is sent.
		/// </summary>
		public Task<PrimaryKeyStringChangesData> GetItemTypePrimaryKeyStringChanges(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			DateTime from,
			DateTime to)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "GetItemTypePrimaryKeyChanges";

			var request = new ApiPrimaryKeyChangesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				From = from,
				To = to
			};

			return GetData<ApiPrimaryKeyChangesRequest, PrimaryKeyStringChangesData>(request, masterSiteId, build, revision,
				syncConcept, action);
		}

		/// <summary>
		/// Sends item types to insert and item types to update together, with the action
		/// "TransferItemTypes". The lists are not checked for null or overlap.
		/// </summary>
		public Task<DataTransferResponse> TransferRcItemTypes(string encryptedDestinationConnectionString, int masterSiteId,
			int build, int revision, List<tHE_SetItemType_DestinationContract> pantheonItemTypesToInsert, 
			List<tHE_SetItemType_DestinationContract> pantheonItemTypesToUpdate)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "TransferItemTypes";
			var request = new TransferItemTypesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				ItemTypesToInsert = pantheonItemTypesToInsert,
				ItemTypesToUpdate = pantheonItemTypesToUpdate
			};
			return GetData<TransferItemTypesRequest, DataTransferResponse>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Has the same filter shape as GetTaxes, for item categories. includeDeleted again
		/// defaults to false.
		/// </summary>
		public Task<tRA_CategoriesWithDeletes_DestinationContract> GetItemCategories(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			DateTime? from = null,
			DateTime? to = null,
			int? skip = null,
			int? take = null,
			bool includeDeleted = false)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = nameof(GetItemCategories);

			var request = new ApiSyncFilterRequest
			{
				DataLink = encryptedDestinationConnectionString,
				From = from,
				To = to,
				Skip = skip,
				Take = take,
				IncludeDeleted = includeDeleted
			};

			return GetData<ApiSyncFilterRequest, tRA_CategoriesWithDeletes_DestinationContract>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Fetches full category records by code, with an action taken from the method name.
		/// </summary>
		public Task<IEnumerable<tRA_SetItemCateg_DestinationContract>> GetItemCategoriesByCodes(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			IEnumerable<string> codes)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = nameof(GetItemCategoriesByCodes);

			var request = new ApiCodesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Codes = codes
			};

			return GetData<ApiCodesRequest, IEnumerable<tRA_SetItemCateg_DestinationContract>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Fetches category records by integer id, passing the ids through unchanged.
		/// </summary>
		public Task<IEnumerable<tRA_SetItemCateg_DestinationContract>> GetItemCategoriesByIds(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			IEnumerable<int> ids)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = nameof(GetItemCategoriesByIds);

			var request = new ApiIdsRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Ids = ids
			};

			return GetData<ApiIdsRequest, IEnumerable<tRA_SetItemCateg_DestinationContract>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Returns RowIdCodeData for category codes, with an action taken from the method name.
		/// </summary>
		public Task<IEnumerable<RowIdCodeData>> GetItemCategoriesMapByCodes(
				string encryptedDestinationConnectionString,
				int masterSiteId,
				int build,
				int revision,
				IEnumerable<string> codes)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = nameof(GetItemCategoriesMapByCodes);

			var request = new ApiCodesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Codes = codes
			};

			return GetData<ApiCodesRequest, IEnumerable<RowIdCodeData>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Asks for category key changes over a required window. The literal action
		/// "GetItemCategoryPrimaryKeyChanges" differs from the method name the same way as for item
		/// types.
		/// </summary>
		public Task<PrimaryKeyStringChangesData> GetItemCategoryPrimaryKeyStringChanges(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			DateTime from,
			DateTime to)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "GetItemCategoryPrimaryKeyChanges";

			var request = new ApiPrimaryKeyChangesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				From = from,
				To = to
			};

			return GetData<ApiPrimaryKeyChangesRequest, PrimaryKeyStringChangesData>(request, masterSiteId, build, revision,
				syncConcept, action);
		}

		/// <summary>
		/// Sends categories to insert and to update together, with the action
		/// "TransferItemCategories" under the Items concept.
		/// </summary>
		public Task<DataTransferResponse> TransferItemCategories(string encryptedDestinationConnectionString, int masterSiteId,
			int build, int revision, List<tHE_SetItemCateg_DestinationContract> pantheonCategoriesToInsert,
			List<tHE_SetItemCateg_DestinationContract> pantheonCategoriesToUpdate)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "TransferItemCategories";
			var request = new TransferItemCategoriesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				ItemCategoriesToInsert = pantheonCategoriesToInsert,
				ItemCategoriesToUpdate = pantheonCategoriesToUpdate
			};
			return GetData<TransferItemCategoriesRequest, DataTransferResponse>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Reads measurement units within an optional window. The literal action
		/// "GetMeasurementUnits" does not match the method name, so searching for GetUnitsOfMeasure
		/// will not find the action text.
		/// </summary>
		public Task<tRA_MeasurementUnitsWithDeletes_DestinationContract> GetUnitsOfMeasure(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			DateTime? from = null,
			DateTime? to = null,
			int? skip = null,
			int? take = null,
			bool includeDeleted = false)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "GetMeasurementUnits";

			var request = new ApiSyncFilterRequest
			{
				DataLink = encryptedDestinationConnectionString,
				From = from,
				To = to,
				Skip = skip,
				Take = take,
				IncludeDeleted = includeDeleted
			};

			return GetData<ApiSyncFilterRequest, tRA_MeasurementUnitsWithDeletes_DestinationContract>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Fetches units by code with the literal action "GetMeasurementUnitsByCodes", which again
		/// differs from the method name.
		/// </summary>
		public Task<IEnumerable<tRA_SetUm_DestinationContract>> GetUnitsOfMeasureByCodes(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision, 
			IEnumerable<string> codes)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "GetMeasurementUnitsByCodes";

			var request = new ApiCodesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Codes = codes
			};

			return GetData<ApiCodesRequest, IEnumerable<tRA_SetUm_DestinationContract>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Fetches units by id with the literal action "GetMeasurementUnitsByIds", which is not
		/// derived from the method name.
		/// </summary>
		public Task<IEnumerable<tRA_SetUm_DestinationContract>> GetUnitsOfMeasureByIds(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			IEnumerable<int> ids)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "GetMeasurementUnitsByIds";

			var request = new ApiIdsRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Ids = ids
			};

			return GetData<ApiIdsRequest, IEnumerable<tRA_SetUm_DestinationContract>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Unlike its unit neighbours, this method takes its action from nameof, so here the action
		/// and method name match exactly.
		/// </summary>
		public Task<IEnumerable<RowIdCodeData>> GetMeasurementUnitsMapByCodes(
				string encryptedDestinationConnectionString,
				int masterSiteId,
				int build,
				int revision,
				IEnumerable<string> codes)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = nameof(GetMeasurementUnitsMapByCodes);

			var request = new ApiCodesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Codes = codes
			};

			return GetData<ApiCodesRequest, IEnumerable<RowIdCodeData>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Asks for unit key changes over a required window, with the literal action
		/// "GetMeasurementUnitPrimaryKeyChanges".
		/// </summary>
		public Task<PrimaryKeyStringChangesData> GetMeasurementUnitPrimaryKeyStringChanges(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			DateTime from,
			DateTime to)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "GetMeasurementUnitPrimaryKeyChanges";

			var request = new ApiPrimaryKeyChangesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				From = from,
				To = to
			};

			return GetData<ApiPrimaryKeyChangesRequest, PrimaryKeyStringChangesData>(request, masterSiteId, build, revision,
				syncConcept, action);
		}

		/// <summary>
		/// Sends units to insert and to update in one request, with the action
		/// "TransferMeasurementUnits".
		/// </summary>
		public Task<DataTransferResponse> TransferMeasurementUnits(string encryptedDestinationConnectionString, int masterSiteId,
			int build, int revision, List<tHE_SetUm_DestinationContract> pantheonMeasuresToInsert,
			List<tHE_SetUm_DestinationContract> pantheonMeasuresToUpdate)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "TransferMeasurementUnits";
			var request = new TransferMeasurementUnitsRequest
			{
				DataLink = encryptedDestinationConnectionString,
				MeasurementUnitsToInsert = pantheonMeasuresToInsert,
				MeasurementUnitsToUpdate = pantheonMeasuresToUpdate
			};
			return GetData<TransferMeasurementUnitsRequest, DataTransferResponse>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Payment methods have their own concept, so they use short generic actions ("Get",
		/// "GetByCodes" and so on) that are also used under other concepts. Changing the concept
		/// here would send the call to a different concept's "Get".
		/// </summary>
		public Task<tRA_PaymentMethodsWithDeletes_DestinationContract> GetPaymentMethods(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			DateTime? from = null,
			DateTime? to = null,
			int? skip = null,
			int? take = null,
			bool includeDeleted = false)
		{
			var syncConcept = SynchronizationConcepts.PaymentMethods.Name;
			var action = "Get";

			var request = new ApiSyncFilterRequest
			{
				DataLink = encryptedDestinationConnectionString,
				From = from,
				To = to,
				Skip = skip,
				Take = take,
				IncludeDeleted = includeDeleted
			};

			return GetData<ApiSyncFilterRequest, tRA_PaymentMethodsWithDeletes_DestinationContract>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Fetches payment method records by code with the generic action "GetByCodes".
		/// </summary>
		public Task<IEnumerable<tRA_SetPayMet_DestinationContract>> GetPaymentMethodsByCodes(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			IEnumerable<string> codes)
		{
			var syncConcept = SynchronizationConcepts.PaymentMethods.Name;
			var action = "GetByCodes";

			var request = new ApiCodesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Codes = codes
			};

			return GetData<ApiCodesRequest, IEnumerable<tRA_SetPayMet_DestinationContract>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Fetches payment method records by integer id with the generic action "GetByIds".
		/// </summary>
		public Task<IEnumerable<tRA_SetPayMet_DestinationContract>> GetPaymentMethodsByIds(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			IEnumerable<int> ids)
		{
			var syncConcept = SynchronizationConcepts.PaymentMethods.Name;
			var action = "GetByIds";

			var request = new ApiIdsRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Ids = ids
			};

			return GetData<ApiIdsRequest, IEnumerable<tRA_SetPayMet_DestinationContract>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Returns RowIdCodeData for payment method codes with the generic action "GetMapByCodes".
		/// </summary>
		public Task<IEnumerable<RowIdCodeData>> GetPaymentMethodsMapByCodes(
				string encryptedDestinationConnectionString,
				int masterSiteId,
				int build,
				int revision,
				IEnumerable<string> codes)
		{
			var syncConcept = SynchronizationConcepts.PaymentMethods.Name;
			var action = "GetMapByCodes";

			var request = new ApiCodesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Codes = codes
			};

			return GetData<ApiCodesRequest, IEnumerable<RowIdCodeData>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Asks for payment method key changes over a required window, with the generic action
		/// "GetPrimaryKeyChanges" under the PaymentMethods concept.
		/// </summary>
		public Task<PrimaryKeyStringChangesData> GetPaymentMethodPrimaryKeyStringChanges(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			DateTime from,
			DateTime to)
		{
			var syncConcept = SynchronizationConcepts.PaymentMethods.Name;
			var action = "GetPrimaryKeyChanges";

			var request = new ApiPrimaryKeyChangesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				From = from,
				To = to,
			};

			return GetData<ApiPrimaryKeyChangesRequest, PrimaryKeyStringChangesData>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Sends payment methods to insert and to update together, with the generic action
		/// "Transfer".
		/// </summary>
		public Task<DataTransferResponse> TransferPaymentMethods(
				string encryptedDestinationConnectionString,
				int masterSiteId,
				int build,
				int revision,
				List<tHE_SetPayMet_DestinationContract> pantheonPaymentMethodsToInsert,
				List<tHE_SetPayMet_DestinationContract> pantheonPaymentMethodsToUpdate)
		{
			var syncConcept = SynchronizationConcepts.PaymentMethods.Name;
			var action = "Transfer";
			var request = new TransferPaymentMethodsRequest
			{
				DataLink = encryptedDestinationConnectionString,
				PaymentMethodsToInsert = pantheonPaymentMethodsToInsert,
				PaymentMethodsToUpdate = pantheonPaymentMethodsToUpdate,
			};
			return GetData<TransferPaymentMethodsRequest, DataTransferResponse>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Reads subjects under the Subjects concept with the generic action "Get", using the same
		/// optional window, paging and includeDeleted flag as the other with-deletes reads.
		/// </summary>
		public Task<tRA_SubjectsWithDeletes_DestinationContract> GetSubjects(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			DateTime? from = null,
			DateTime? to = null,
			int? skip = null,
			int? take = null,
			bool includeDeleted = false)
		{
			var syncConcept = SynchronizationConcepts.Subjects.Name;
			var action = "Get";

			var request = new ApiSyncFilterRequest
			{
				DataLink = encryptedDestinationConnectionString,
				From = from,
				To = to,
				Skip = skip,
				Take = take,
				IncludeDeleted = includeDeleted
			};

			return GetData<ApiSyncFilterRequest, tRA_SubjectsWithDeletes_DestinationContract>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Asks for subject key changes over a required window. It shares the action
		/// "GetPrimaryKeyChanges" with payment methods and items and is told apart only by the
		/// concept.
		/// </summary>
		public Task<PrimaryKeyStringChangesData> GetSubjectPrimaryKeyStringChanges(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			DateTime from,
			DateTime to)
		{
			var syncConcept = SynchronizationConcepts.Subjects.Name;
			var action = "GetPrimaryKeyChanges";

			var request = new ApiPrimaryKeyChangesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				From = from,
				To = to
			};

			return GetData<ApiPrimaryKeyChangesRequest, PrimaryKeyStringChangesData>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Fetches subject records by code with the generic action "GetByCodes".
		/// </summary>
		public Task<IEnumerable<tRA_SetSubj_DestinationContract>> GetSubjectsByCodes(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			IEnumerable<string> codes)
		{
			var syncConcept = SynchronizationConcepts.Subjects.Name;
			var action = "GetByCodes";

			var request = new ApiCodesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Codes = codes
			};

			return GetData<ApiCodesRequest, IEnumerable<tRA_SetSubj_DestinationContract>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Fetches subject records by integer id with the generic action "GetByIds".
		/// </summary>
		public Task<IEnumerable<tRA_SetSubj_DestinationContract>> GetSubjectsByIds(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			IEnumerable<int> ids)
		{
			var syncConcept = SynchronizationConcepts.Subjects.Name;
			var action = "GetByIds";

			var request = new ApiIdsRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Ids = ids
			};

			return GetData<ApiIdsRequest, IEnumerable<tRA_SetSubj_DestinationContract>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Returns RowIdCodeData for subject codes with the generic action "GetMapByCodes".
		/// </summary>
		public Task<IEnumerable<RowIdCodeData>> GetSubjectsMapByCodes(
				string encryptedDestinationConnectionString,
				int masterSiteId,
				int build,
				int revision,
				IEnumerable<string> codes)
		{
			var syncConcept = SynchronizationConcepts.Subjects.Name;
			var action = "GetMapByCodes";

			var request = new ApiCodesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Codes = codes
			};

			return GetData<ApiCodesRequest, IEnumerable<RowIdCodeData>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Sends subjects to insert and to update in one request with the action "Transfer" under
		/// the Subjects concept.
		/// </summary>
		public Task<DataTransferResponse> TransferSubjects(
			string encryptedDestinationConnectionString,
			int masterSiteId, 
			int build, 
			int revision,
			List<tHE_SetSubj_DestinationContract> pantheonSubjectsToInsert,
			List<tHE_SetSubj_DestinationContract> pantheonSubjectsToUpdate)
		{
			var syncConcept = SynchronizationConcepts.Subjects.Name;
			var action = "Transfer";
			var request = new TransferSubjectsRequest
			{
				DataLink = encryptedDestinationConnectionString,
				SubjectsToInsert = pantheonSubjectsToInsert,
				SubjectsToUpdate = pantheonSubjectsToUpdate
			};
			return GetData<TransferSubjectsRequest, DataTransferResponse>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Reads items under the Items concept with the generic action "Get". Taxes, item types,
		/// categories and units share this concept, so only their more specific action names keep
		/// their calls apart from this one.
		/// </summary>
		public Task<tRA_ItemsWithDeletes_DestinationContract> GetItems(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			DateTime? from = null,
			DateTime? to = null,
			int? skip = null,
			int? take = null,
			bool includeDeleted = false)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "Get";

			var request = new ApiSyncFilterRequest
			{
				DataLink = encryptedDestinationConnectionString,
				From = from,
				To = to,
				Skip = skip,
				Take = take,
				IncludeDeleted = includeDeleted
			};

			return GetData<ApiSyncFilterRequest, tRA_ItemsWithDeletes_DestinationContract>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Fetches item records by code with the generic action "GetByCodes" under the Items
		/// concept.
		/// </summary>
		public Task<IEnumerable<tRA_SetItem_DestinationContract>> GetItemsByCodes(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			IEnumerable<string> codes)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "GetByCodes";

			var request = new ApiCodesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Codes = codes
			};

			return GetData<ApiCodesRequest, IEnumerable<tRA_SetItem_DestinationContract>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Fetches item records by integer id with the generic action "GetByIds".
		/// </summary>
		public Task<IEnumerable<tRA_SetItem_DestinationContract>> GetItemsByIds(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			IEnumerable<int> ids)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "GetByIds";

			var request = new ApiIdsRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Ids = ids
			};

			return GetData<ApiIdsRequest, IEnumerable<tRA_SetItem_DestinationContract>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Returns RowIdCodeData for item codes with the generic action "GetMapByCodes".
		/// </summary>
		public Task<IEnumerable<RowIdCodeData>> GetItemsMapByCodes(
				string encryptedDestinationConnectionString,
				int masterSiteId,
				int build,
				int revision,
				IEnumerable<string> codes)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "GetMapByCodes";

			var request = new ApiCodesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				Codes = codes
			};

			return GetData<ApiCodesRequest, IEnumerable<RowIdCodeData>>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Asks for item key changes over a required window with the generic action
		/// "GetPrimaryKeyChanges".
		/// </summary>
		public Task<PrimaryKeyStringChangesData> GetItemPrimaryKeyStringChanges(
			string encryptedDestinationConnectionString,
			int masterSiteId,
			int build,
			int revision,
			DateTime from,
			DateTime to)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "GetPrimaryKeyChanges";

			var request = new ApiPrimaryKeyChangesRequest
			{
				DataLink = encryptedDestinationConnectionString,
				From = from,
				To = to,
			};

			return GetData<ApiPrimaryKeyChangesRequest, PrimaryKeyStringChangesData>(request, masterSiteId, build, revision, syncConcept, action);
		}

		/// <summary>
		/// Sends items to insert and to update together with the action "Transfer" under the Items
		/// concept. The two lists go out unchanged, and the outcome comes back as a
		/// DataTransferResponse.
		/// </summary>
		public Task<DataTransferResponse> TransferItems(
			string encryptedDestinationConnectionString,
			int masterSiteId, 
			int build, 
			int revision,
			List<tHE_SetItem_DestinationContract> pantheonItemsToInsert,
			List<tHE_SetItem_DestinationContract> pantheonItemsToUpdate)
		{
			var syncConcept = SynchronizationConcepts.Items.Name;
			var action = "Transfer";
			var request = new TransferItemsRequest
			{
				DataLink = encryptedDestinationConnectionString,
				ItemsToInsert = pantheonItemsToInsert,
				ItemsToUpdate = pantheonItemsToUpdate
			};
			return GetData<TransferItemsRequest, DataTransferResponse>(request, masterSiteId, build, revision, syncConcept, action);
		}
	}
}
