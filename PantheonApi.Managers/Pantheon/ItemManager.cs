/*
 * Acts as the layer between encrypted connection strings and the item, tax, category, type and
 * measurement-unit repositories. Every public method first decrypts its connection string and
 * builds new repositories over the plain string. Read methods then fetch rows and, for the most
 * part, map them to contracts with the Transform extensions. Transfer methods validate incoming
 * contracts, map the valid ones to database rows and hand an insert list and an update list to one
 * repository call. The class has no fields, so calls share no state and need no particular order.
 */
using Encryption;
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories;
using PantheonApi.Managers.Transformators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon
{
    /// <summary>
    /// Has no fields; everything a method needs is created inside that method and is not reused by
    /// later calls.
    /// </summary>
    public class ItemManager
    {
        /// <summary>
        /// Reads a page of items bounded by the optional from and to dates, with skip and take for
        /// paging, and wraps the result in a contract where only Items is filled. A null repository
        /// result is returned as null, so callers must check for null as well as for an empty Items
        /// sequence.
        /// </summary>
        public async Task<tRA_ItemsWithDeletes_DestinationContract> GetItemsAsync
            (string encryptedConnectionString, DateTime? from, DateTime? to, int? skip, int? take, bool includeDeleted)
        {
            // Decryption comes before any repository exists, because both repositories below are
            // built from the plain string.
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);

            var itemRepository = new PantheonItemRepository(decryptedStr);
            var changeTracker = new PantheonChangeTrackingRepository(new PantheonApi.Common.AppConfig
                {
                        ConnectionString = decryptedStr
                });

            var dbItems = await itemRepository.GetItemsAsync(from, to, skip, take);

            // A null result from the repository is passed on as a null contract, not as an empty
            // one.
            if (dbItems == null)
            {
                return null;
            }

            return new tRA_ItemsWithDeletes_DestinationContract
                    {
                        Items = dbItems.Transform(),
                    };
        }

        #region Taxes

        /// <summary>
        /// Looks up taxes by numeric id and maps them to tRA tax contracts. A null repository
        /// result becomes a null return; any other result, including an empty one, is transformed.
        /// </summary>
        public async Task<IEnumerable<tRA_SetTax_DestinationContract>> GetTaxesByIdsAsync(string encryptedConnectionString, IEnumerable<int> ids)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var itemRepository = new PantheonItemRepository(decryptedStr);
            var dbTaxes = await itemRepository.GetTaxesByIdsAsync(ids);

            if (dbTaxes == null)
            {
                return null;
            }

            // Transform is the extension that maps the database tax rows to tRA_SetTax contracts.
            return dbTaxes.Transform();
        }

        #endregion

        #region Items

        /// <summary>
        /// Looks up items by their codes and maps them to tRA item contracts. It follows the same
        /// null rule as the id-based lookups.
        /// </summary>
        public async Task<IEnumerable<tRA_SetItem_DestinationContract>> GetItemsByCodesAsync(string encryptedConnectionString, IEnumerable<string> codes)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);

            var itemRepository = new PantheonItemRepository(decryptedStr);
            var dbItems = await itemRepository.GetItemsByCodesAsync(codes);

            if (dbItems == null)
            {
                return null;
            }

            return dbItems.Transform();
        }

        /// <summary>
        /// Validates each incoming item, maps the valid ones to tHE_SetItem_Db rows and writes both
        /// lists in one repository call. Validation errors are kept per ReferredId, and invalid
        /// items are left out of the write. The returned response can therefore hold both per-item
        /// validation errors and the repository's id-code result. A null repository result adds a
        /// general error under key 0 instead.
        /// </summary>
        public async Task<DataTransferResponse> TransferItemsAsync(string dataLink, IEnumerable<tHE_SetItem_DestinationContract> itemsToInsert,
                                                                   IEnumerable<tHE_SetItem_DestinationContract> itemsToUpdate)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(dataLink);

            var itemRepository = new PantheonItemRepository(decryptedStr);

            // This one response gathers every validation error from both loops, together with the
            // final outcome of the repository call.
            var dataTransferResponse = new DataTransferResponse();

            var pantheonItemsToInsert = new List<tHE_SetItem_Db>();
            var pantheonItemsToUpdate = new List<tHE_SetItem_Db>();

            // Each insert candidate is validated on its own. A failure is recorded under the
            // caller's ReferredId and only that item is skipped, so one bad item does not stop the
            // rest.
            foreach (var item in itemsToInsert)
            {
                var validationResponse = tHE_SetItem_DestinationContract_Validator.Validate(item);

                if (validationResponse.HasErrors)
                {
                    dataTransferResponse.AddValidationResponse(item.ReferredId, validationResponse);
                    continue;
                }

                // Insert rows leave anQId unset, unlike the update rows below. A missing min_stock
                // becomes zero: null gives 0.0m and 5 gives 5m.
                var dbItem = new tHE_SetItem_Db
                                 {
                                         acIdent = item.code,
                                         acActive = item.is_active,
                                         acClassif = item.tHE_SetItem_acClassif,
                                         tHE_SetItemExtItemSubj_acCode = item.upc_code,
                                         acName = item.name,
                                         acSetOfItem = item.tHE_SetItem_acSetOfItem,
                                         acUm = item.tHE_SetItem_acUm,
                                         acVATCode = item.acVatCode,
                                         adTimeChg = item.system_version_uts,
                                         anMinStock = item.min_stock.HasValue ? (decimal) item.min_stock.Value : 0.0m,
                                         anRTPrice = item.price,
                                         anSalePrice = (decimal) item.price_with_tax,
                                         anVAT = item.anVat,
                                         priceFee = (decimal) item.price_fee
                                 };

                pantheonItemsToInsert.Add(dbItem);
            }

            // The update loop uses the same validation and the same mapping. Its only difference
            // is that PantheonId is copied into anQId.
            foreach (var item in itemsToUpdate)
            {
                var validationResponse = tHE_SetItem_DestinationContract_Validator.Validate(item);

                if (validationResponse.HasErrors)
                {
                    dataTransferResponse.AddValidationResponse(item.ReferredId, validationResponse);
                    continue;
                }

                var dbItem = new tHE_SetItem_Db
                                 {
                                         acIdent = item.code,
                                         acActive = item.is_active,
                                         acClassif = item.tHE_SetItem_acClassif,
                                         tHE_SetItemExtItemSubj_acCode = item.upc_code,
                                         acName = item.name,
                                         acSetOfItem = item.tHE_SetItem_acSetOfItem,
                                         acUm = item.tHE_SetItem_acUm,
                                         acVATCode = item.acVatCode,
                                         adTimeChg = item.system_version_uts,
                                         anMinStock = item.min_stock.HasValue ? (decimal) item.min_stock.Value : 0.0m,
                                         anRTPrice = item.price,
                                         anSalePrice = (decimal) item.price_with_tax,
                                         anVAT = item.anVat,
                                         anQId = item.PantheonId,
                                         priceFee = (decimal) item.price_fee
                                 };

                pantheonItemsToUpdate.Add(dbItem);
            }
            
            // Both lists go to the repository in a single call even when one or both are empty,
            // for example when every incoming item failed validation.
            var idsCodes = await itemRepository.ProcessItemsAsync(pantheonItemsToInsert, pantheonItemsToUpdate);

            // A null result is treated as failure of the whole write. The message goes under key 0
            // because it belongs to no single item, and the validation errors gathered above stay
            // in the response.
            if (idsCodes == null)
            {
                dataTransferResponse.AddErrorMessage(0, "FATAL ERROR WHILE PROCESSING ITEMS!");
            }
            else
            {
                // On success the repository's id-code data is stored unchanged on the response.
                dataTransferResponse.InsertedRowIdCodes = idsCodes;
            }

            return dataTransferResponse;
        }

        /// <summary>
        /// Looks up items by numeric id and maps them to the same tRA item contracts as the
        /// code-based lookup. Null is passed on as null.
        /// </summary>
        public async Task<IEnumerable<tRA_SetItem_DestinationContract>> GetItemsByIdsAsync(string encryptedConnectionString, IEnumerable<int> ids)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);

            var itemRepository = new PantheonItemRepository(decryptedStr);
            var dbItems = await itemRepository.GetItemsByIdsAsync(ids);

            if (dbItems == null)
            {
                return null;
            }

            return dbItems.Transform();
        }

        #endregion

        #region MeasurementUnits

        /// <summary>
        /// Looks up measurement units by numeric id and returns tRA_SetUm contracts, or null when
        /// the repository returns null.
        /// </summary>
        public async Task<IEnumerable<tRA_SetUm_DestinationContract>> GetMeasurementUnitsByIdsAsync(string encryptedConnectionString, IEnumerable<int> ids)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var itemRepository = new PantheonItemRepository(decryptedStr);
            var dbUnits = await itemRepository.GetMeasurementUnitsByIdsAsync(ids);

            if (dbUnits == null)
            {
                return null;
            }

            return dbUnits.Transform();
        }

        #endregion

        #region Item Types

        /// <summary>
        /// Looks up item types by numeric id and returns tRA item type contracts, or null when the
        /// repository returns null.
        /// </summary>
        public async Task<IEnumerable<tRA_SetItemType_DestinationContract>> GetItemTypesByIdsAsync(string encryptedConnectionString, IEnumerable<int> ids)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var itemRepository = new PantheonItemRepository(decryptedStr);
            var dbItemTypes = await itemRepository.GetItemTypesByIdsAsync(ids);

            if (dbItemTypes == null)
            {
                return null;
            }

            return dbItemTypes.Transform();
        }

        #endregion

        #region Id code mapping

        /// <summary>
        /// The id-code lookups pass the repository result straight through, with no null check and
        /// no transformation, so callers get exactly what the repository returns for the given
        /// codes.
        /// </summary>
        public async Task<IEnumerable<RowIdCodeData>> GetItemTypesIdCodeDataByCodesAsync(string encryptedConnectionString, IEnumerable<string> codes)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var itemRepository = new PantheonItemRepository(decryptedStr);
            return await itemRepository.GetItemTypesIdCodeMapByCodesAsync(codes);
        }

        /// <summary>
        /// Same pass-through lookup as the others, this time for taxes.
        /// </summary>
        public async Task<IEnumerable<RowIdCodeData>> GetTaxesIdCodeDataByCodesAsync(string encryptedConnectionString, IEnumerable<string> codes)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var itemRepository = new PantheonItemRepository(decryptedStr);
            return await itemRepository.GetTaxesIdCodeDataByCodesAsync(codes);
        }

        /// <summary>
        /// Same pass-through lookup, this time for item categories.
        /// </summary>
        public async Task<IEnumerable<RowIdCodeData>> GetItemCategoriesIdCodeDataByCodesAsync(string encryptedConnectionString, IEnumerable<string> codes)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var itemRepository = new PantheonItemRepository(decryptedStr);
            return await itemRepository.GetItemCategoriesIdCodeMapByCodesAsync(codes);
        }

        /// <summary>
        /// Same pass-through lookup, this time for measurement units.
        /// </summary>
        public async Task<IEnumerable<RowIdCodeData>> GetMeasurementUnitsIdCodeDataByCodesAsync(string encryptedConnectionString, IEnumerable<string> codes)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var itemRepository = new PantheonItemRepository(decryptedStr);
            return await itemRepository.GetMeasurementUnitsIdCodeMapByCodesAsync(codes);
        }

        /// <summary>
        /// Same pass-through lookup, this time for items themselves.
        /// </summary>
        public async Task<IEnumerable<RowIdCodeData>> GetIdCodeDataByCodesAsync(string encryptedConnectionString, IEnumerable<string> codes)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var itemRepository = new PantheonItemRepository(decryptedStr);
            return await itemRepository.GetIdCodeMapByCodesAsync(codes);
        }

        #endregion

        #region Primary key changes

        /// <summary>
        /// Reports key renames and deletions for item categories between from and to. Renames of
        /// rows that were also deleted in the window are dropped, so each anQId shows up in at most
        /// one list. For example, with changes for anQId 7 and 9 and a delete for 7, ChangedKeys
        /// holds only 9 and DeletedAnQIds holds 7.
        /// </summary>
        public async Task<PrimaryKeyStringChangesData> GetItemCategoryPrimaryKeyChanges(string encryptedConnectionString, DateTime from, DateTime to)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);

            var changeTrackingRepository = new PantheonChangeTrackingRepository(new AppConfig
                                                                                    {
                                                                                            ConnectionString = decryptedStr,
                                                                                    });

            // The table name tells the change-tracking repository which table's key history to
            // read, for both the changes and the deletes.
            const string tableName = "tHE_SetItemCateg";

            // ToList materializes the changes so that entries can be removed from them below.
            var dbItemCategoryChanges = (await changeTrackingRepository.GetPrimaryKeyStringChangesAsync(tableName, from, to)).ToList();
            var itemCategoryDeletes = await changeTrackingRepository.GetPrimaryKeyStringDeletesAsync(tableName, from, to);

            var changesToRemove = new List<tPA_PrimaryKeyStringChanges_Db>();

            // The nested loop compares every delete with every change, so its cost grows with the
            // product of the two counts. If several deletes share an anQId, the matching change is
            // queued more than once; the extra Remove calls find nothing and return false.
            foreach (var delete in itemCategoryDeletes)
            {
                foreach (var change in dbItemCategoryChanges)
                {
                    if (change.anQId == delete.anQId)
                    {
                        changesToRemove.Add(change);
                    }
                }
            }

            // Removal happens only after the loops, because removing from dbItemCategoryChanges
            // while the inner loop enumerates it would throw InvalidOperationException.
            foreach (var changeToRemove in changesToRemove)
            {
                dbItemCategoryChanges.Remove(changeToRemove);
            }

            // Both Select projections are deferred, so the trimming and the second pass over the
            // deletes happen when the caller enumerates them. Trimming removes padding around the
            // stored keys, so that " A1 " is reported as "A1".
            return new PrimaryKeyStringChangesData
                       {
                               ChangedKeys = dbItemCategoryChanges.Select(dbChange => new CodeChanges {NewKey = dbChange.NewKey.Trim(), OldKey = dbChange.OldKey.Trim(), anQId = dbChange.anQId}),
                               DeletedAnQIds = itemCategoryDeletes.Select(dbDelete => dbDelete.anQId)
                       };
        }

        /// <summary>
        /// Applies the same rename and delete filtering as the category version, here to the
        /// tHE_SetItemType key history.
        /// </summary>
        public async Task<PrimaryKeyStringChangesData> GetItemTypePrimaryKeyChanges(string encryptedConnectionString, DateTime from, DateTime to)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);

            var changeTrackingRepository = new PantheonChangeTrackingRepository(new AppConfig
                                                                                    {
                                                                                            ConnectionString = decryptedStr,
                                                                                    });

            const string tableName = "tHE_SetItemType";

            var dbItemTypeChanges = (await changeTrackingRepository.GetPrimaryKeyStringChangesAsync(tableName, from, to)).ToList();
            var itemTypeDeletes = await changeTrackingRepository.GetPrimaryKeyStringDeletesAsync(tableName, from, to);

            var changesToRemove = new List<tPA_PrimaryKeyStringChanges_Db>();

            // A change is dropped when its anQId matches any delete in the same window.
            foreach (var delete in itemTypeDeletes)
            {
                foreach (var change in dbItemTypeChanges)
                {
                    if (change.anQId == delete.anQId)
                    {
                        changesToRemove.Add(change);
                    }
                }
            }

            foreach (var changeToRemove in changesToRemove)
            {
                dbItemTypeChanges.Remove(changeToRemove);
            }

            return new PrimaryKeyStringChangesData
                       {
                               ChangedKeys = dbItemTypeChanges.Select(dbChange => new CodeChanges {NewKey = dbChange.NewKey.Trim(), OldKey = dbChange.OldKey.Trim(), anQId = dbChange.anQId}),
                               DeletedAnQIds = itemTypeDeletes.Select(dbDelete => dbDelete.anQId)
                       };
        }

        /// <summary>
        /// Applies the same rename and delete filtering to the tHE_SetUM key history, for
        /// measurement units.
        /// </summary>
        public async Task<PrimaryKeyStringChangesData> GetMeasurementUnitPrimaryKeyChanges(string encryptedConnectionString, DateTime from, DateTime to)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);

            var changeTrackingRepository = new PantheonChangeTrackingRepository(new AppConfig
                                                                                    {
                                                                                            ConnectionString = decryptedStr,
                                                                                    });

            const string tableName = "tHE_SetUM";

            var dbMeasurementUnitChanges = (await changeTrackingRepository.GetPrimaryKeyStringChangesAsync(tableName, from, to)).ToList();
            var measurementUnitDeletes = await changeTrackingRepository.GetPrimaryKeyStringDeletesAsync(tableName, from, to);

            var changesToRemove = new List<tPA_PrimaryKeyStringChanges_Db>();

            // Deleted units take priority over renames that share their anQId.
            foreach (var delete in measurementUnitDeletes)
            {
                foreach (var change in dbMeasurementUnitChanges)
                {
                    if (change.anQId == delete.anQId)
                    {
                        changesToRemove.Add(change);
                    }
                }
            }

            foreach (var changeToRemove in changesToRemove)
            {
                dbMeasurementUnitChanges.Remove(changeToRemove);
            }

            return new PrimaryKeyStringChangesData
                       {
                               ChangedKeys = dbMeasurementUnitChanges.Select(dbChange => new CodeChanges {NewKey = dbChange.NewKey.Trim(), OldKey = dbChange.OldKey.Trim(), anQId = dbChange.anQId}),
                               DeletedAnQIds = measurementUnitDeletes.Select(dbDelete => dbDelete.anQId)
                       };
        }

        /// <summary>
        /// Applies the same rename and delete filtering to the tHE_SetItem key history, for items.
        /// </summary>
        public async Task<PrimaryKeyStringChangesData> GetItemPrimaryKeyChanges(string encryptedConnectionString, DateTime from, DateTime to)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);

            var changeTrackingRepository = new PantheonChangeTrackingRepository(new AppConfig
                                                                                    {
                                                                                            ConnectionString = decryptedStr,
                                                                                    });

            const string tableName = "tHE_SetItem";

            var dbItemChanges = (await changeTrackingRepository.GetPrimaryKeyStringChangesAsync(tableName, from, to)).ToList();
            var itemDeletes = await changeTrackingRepository.GetPrimaryKeyStringDeletesAsync(tableName, from, to);

            var changesToRemove = new List<tPA_PrimaryKeyStringChanges_Db>();

            // A renamed item that was later deleted in the window shows up only in DeletedAnQIds.
            foreach (var delete in itemDeletes)
            {
                foreach (var change in dbItemChanges)
                {
                    if (change.anQId == delete.anQId)
                    {
                        changesToRemove.Add(change);
                    }
                }
            }

            foreach (var changeToRemove in changesToRemove)
            {
                dbItemChanges.Remove(changeToRemove);
            }

            return new PrimaryKeyStringChangesData
                       {
                               ChangedKeys = dbItemChanges.Select(dbChange => new CodeChanges {NewKey = dbChange.NewKey.Trim(), OldKey = dbChange.OldKey.Trim(), anQId = dbChange.anQId}),
                               DeletedAnQIds = itemDeletes.Select(dbDelete => dbDelete.anQId)
                       };
        }

        #endregion

        /// <summary>
        /// Fetches the part rows for the given item codes and maps them to tRA_SetProdSt contracts.
        /// A null repository result is returned as null.
        /// </summary>
        public async Task<IEnumerable<tRA_SetProdSt_DestinationContract>> GetItemPartsByItemCodesAsync(string encryptedConnectionString, List<string> itemCodes)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var itemRepository = new PantheonItemRepository(decryptedStr);

            var dbItemStrut = await itemRepository.GetItemPartsByItemCodesAsync(itemCodes);

            if (dbItemStrut == null)
            {
                return null;
            }

            return dbItemStrut.Transform();
        }

        #region Tax

        /// <summary>
        /// Builds a tax snapshot with three parts: the taxes in the window or page, the codes
        /// deleted in the window, and the codes renamed in the window. It returns null as soon as
        /// any of the three repository calls returns null. Unlike GetItemsAsync, it passes
        /// includeDeleted on to the repository.
        /// </summary>
        public async Task<tRA_TaxesWithDeletes_DestinationContract> GetTaxesAsync
            (string encryptedConnectionString, DateTime? from, DateTime? to, int? skip, int? take, bool includeDeleted)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);

            var itemRepository = new PantheonItemRepository(decryptedStr);
            var changeTrackingRepository = new PantheonChangeTrackingRepository(new AppConfig {ConnectionString = decryptedStr});

            // One table name is shared by the delete query and the key-change query, so both read
            // the same tax history.
            const string tableName = "tHE_SetTax";

            // The page of taxes is read first; the later queries depend on it, and a null here
            // ends the method early.
            var dbTaxes = await itemRepository.GetTaxesAsync(from, to, skip, take, includeDeleted);

            if (dbTaxes == null)
            {
                return null;
            }

            // Missing bounds are widened to a fixed wide range. With from null and to set to a
            // date in 2020, the delete window runs from 1990-01-01 up to that date.
            var dbTaxDeletes =
                    await changeTrackingRepository.GetPrimaryKeyStringDeletesAsync(tableName, @from ?? new DateTime(1990, 1, 1), to ?? new DateTime(2500, 1, 1));

            if (dbTaxDeletes == null)
            {
                return null;
            }

            // Maps each loaded tax's anQId to its current VAT code, so the change query can relate
            // history to the rows just read. ToDictionary throws ArgumentException if two taxes
            // share an anQId.
            var oldTaxKeysByIds = dbTaxes.ToDictionary(pm => pm.anQId, pm => pm.acVATCode);

            // The same defaulted window is used here as for the deletes, so both parts of the
            // result cover the same period.
            var taxChanges = await changeTrackingRepository.GetTablePrimaryKeyChanges(oldTaxKeysByIds, tableName, @from ?? new DateTime(1990, 1, 1), to ?? new DateTime(2500, 1, 1));

            if (taxChanges == null)
            {
                return null;
            }

            // The deleted codes are wrapped in base tax contracts that carry only a code. Each
            // change pair's Key and Value become OldKey and NewKey.
            return new tRA_TaxesWithDeletes_DestinationContract
                       {
                               Taxes = dbTaxes.Transform(),
                               DeletedTaxCodes = dbTaxDeletes.Select(del => new tRA_SetTax_Base_DestinationContract
                                                                                {
                                                                                        code = del.PrimaryKey
                                                                                }),
                               ChangedTaxCodes = taxChanges.Select(change => new CodeChanges
                                                                                  {
                                                                                          OldKey = change.Key,
                                                                                          NewKey = change.Value,
                                                                                  })
                       };
        }

        /// <summary>
        /// Looks up taxes by code and maps them to tRA tax contracts. Null is passed on as null.
        /// </summary>
        public async Task<IEnumerable<tRA_SetTax_DestinationContract>> GetTaxesByCodesAsync(string encryptedConnectionString, IEnumerable<string> codes)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);

            var itemRepository = new PantheonItemRepository(decryptedStr);
            var dbTaxes = await itemRepository.GetTaxesByCodesAsync(codes);

            if (dbTaxes == null)
            {
                return null;
            }

            return dbTaxes.Transform();
        }

        /// <summary>
        /// Writes taxes in the same way as the other transfers, with two differences. An insert
        /// whose code already exists in the database goes to the update list. The repository result
        /// is an integer, not id-code data, so no InsertedRowIdCodes are set.
        /// </summary>
        public async Task<DataTransferResponse> TransferTaxesAsync(string dataLink, IEnumerable<tHE_SetTax_DestinationContract> taxesToInsert,
                                                                   IEnumerable<tHE_SetTax_DestinationContract> taxesToUpdate)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(dataLink);
            var itemRepository = new PantheonItemRepository(decryptedStr);

            var dataTransferResponse = new DataTransferResponse();

            var pantheonTaxesToInsert = new List<tHE_SetTax_Db>();
            var pantheonTaxesToUpdate = new List<tHE_SetTax_Db>();

            // The code list combines insert and update candidates before validation runs, so codes
            // of items that later fail validation are looked up too.
            var taxCodesList = taxesToInsert.Select(tti => tti.code).ToList();

            taxCodesList.AddRange(taxesToUpdate.Select(ttu => ttu.code));

            // Existing taxes are keyed by their trimmed VAT code. ToDictionary throws
            // ArgumentException if two stored codes trim to the same value, and
            // ArgumentNullException if the lookup returns null.
            var dbTaxesByCodes = (await itemRepository.GetTaxesByCodesAsync(taxCodesList)).ToDictionary(et => et.acVATCode.Trim(), et => et);

            foreach (var item in taxesToInsert)
            {
                var validationResponse = tHE_SetTax_DestinationContract_TransferValidator.Validate(item);

                if (validationResponse.HasErrors)
                {
                    dataTransferResponse.AddValidationResponse(item.ReferredId, validationResponse);
                    continue;
                }

                // system_version_uts is nullable here, and .Value throws InvalidOperationException
                // when it has no value. No anQId is set on tax rows in either loop.
                var dbTax = new tHE_SetTax_Db
                                {
                                        acName = item.tax_ref,
                                        acVATCode = item.code,
                                        adTimeChg = item.system_version_uts.Value,
                                        anVAT = item.factor
                                };

                // The incoming code is compared untrimmed with the trimmed stored codes. If "VAT1"
                // already exists, an insert of "VAT1" becomes an update.
                if (dbTaxesByCodes.ContainsKey(item.code))
                {
                    pantheonTaxesToUpdate.Add(dbTax);
                }
                else
                {
                    pantheonTaxesToInsert.Add(dbTax);
                }
            }

            // Update candidates always go to the update list, whether or not their code was found
            // above.
            foreach (var item in taxesToUpdate)
            {
                var validationResponse = tHE_SetTax_DestinationContract_TransferValidator.Validate(item);

                if (validationResponse.HasErrors)
                {
                    dataTransferResponse.AddValidationResponse(item.ReferredId, validationResponse);
                    continue;
                }

                var dbTax = new tHE_SetTax_Db
                                {
                                        acName = item.tax_ref,
                                        acVATCode = item.code,
                                        adTimeChg = item.system_version_uts.Value,
                                        anVAT = item.factor
                                };

                pantheonTaxesToUpdate.Add(dbTax);
            }

            // A negative return is treated as failure of the whole write. Zero or a positive value
            // leaves the response holding only the validation errors, if there were any.
            var ret = await itemRepository.ProcessTaxesAsync(pantheonTaxesToInsert, pantheonTaxesToUpdate);

            if (ret < 0)
            {
                dataTransferResponse.AddErrorMessage(0, "FATAL ERROR WHILE PROCESSING TAXES!");
            }

            return dataTransferResponse;
        }

        #endregion

        #region ItemCategory

        /// <summary>
        /// Reads a page of item categories, passing true as the repository's final flag, and wraps
        /// them in a contract where only Categories is filled. Null is passed on as null.
        /// </summary>
        public async Task<tRA_CategoriesWithDeletes_DestinationContract> GetItemCategoriesAsync
            (string encryptedConnectionString, DateTime? from, DateTime? to, int? skip, int? take)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);

            var itemRepository = new PantheonItemRepository(decryptedStr);
            var changeTrackingRepository = new PantheonChangeTrackingRepository(new AppConfig {ConnectionString = decryptedStr});

            // The fixed true argument takes the place of an includeDeleted parameter, which this
            // method does not accept.
            var dbItemCategories = await itemRepository.GetItemCategoriesAsync(from, to, skip, take, true);

            if (dbItemCategories == null)
            {
                return null;
            }

            return new tRA_CategoriesWithDeletes_DestinationContract
                       {
                               Categories = dbItemCategories.TransformToRaContract()
                       };
        }

        /// <summary>
        /// Looks up item categories by code. TransformToRaContract maps them to tRA contracts, and
        /// null is passed on as null.
        /// </summary>
        public async Task<IEnumerable<tRA_SetItemCateg_DestinationContract>> GetItemCategoriesByCodesAsync(string encryptedConnectionString, IEnumerable<string> codes)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);

            var itemRepository = new PantheonItemRepository(decryptedStr);
            var dbItemCategories = await itemRepository.GetItemCategoriesByCodesAsync(codes);

            if (dbItemCategories == null)
            {
                return null;
            }

            return dbItemCategories.TransformToRaContract();
        }

        /// <summary>
        /// Looks up item categories by numeric id, using the same mapping and null rule as the
        /// code-based lookup.
        /// </summary>
        public async Task<IEnumerable<tRA_SetItemCateg_DestinationContract>> GetItemCategoriesByIdsAsync(string encryptedConnectionString, IEnumerable<int> ids)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);

            var itemRepository = new PantheonItemRepository(decryptedStr);
            var dbItemCategories = await itemRepository.GetItemCategoriesByIdsAsync(ids);

            if (dbItemCategories == null)
            {
                return null;
            }

            return dbItemCategories.TransformToRaContract();
        }

        /// <summary>
        /// Writes item categories in the same way as TransferItemsAsync: validation is per item,
        /// failures go under ReferredId, and there is one repository call for both lists. A null
        /// result adds an error under key 0, otherwise the id-code data is attached.
        /// </summary>
        public async Task<DataTransferResponse> TransferItemCategoriesAsync(string dataLink, IEnumerable<tHE_SetItemCateg_DestinationContract> categoriesToInsert,
                                                                            IEnumerable<tHE_SetItemCateg_DestinationContract> categoriesToUpdate)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(dataLink);

            var itemRepository = new PantheonItemRepository(decryptedStr);

            var dataTransferResponse = new DataTransferResponse();

            var pantheonCategoriesToInsert = new List<tHE_SetItemCateg_Db>();
            var pantheonCategoriesToUpdate = new List<tHE_SetItemCateg_Db>();

            foreach (var item in categoriesToInsert)
            {
                var validationResponse = tHE_SetItemCateg_DestinationContract_Validator.Validate(item);

                if (validationResponse.HasErrors)
                {
                    dataTransferResponse.AddValidationResponse(item.ReferredId, validationResponse);
                    continue;
                }

                // The incoming code is stored as acClassif, which is the category's code field in
                // the database row.
                var dbCategory = new tHE_SetItemCateg_Db
                                     {
                                             acClassif = item.code,
                                             acName = item.acName,
                                             adTimeChg = item.system_version_uts
                                         };

                pantheonCategoriesToInsert.Add(dbCategory);
            }

            foreach (var item in categoriesToUpdate)
            {
                var validationResponse = tHE_SetItemCateg_DestinationContract_Validator.Validate(item);

                if (validationResponse.HasErrors)
                {
                    dataTransferResponse.AddValidationResponse(item.ReferredId, validationResponse);
                    continue;
                }

                // Update rows differ from insert rows only by carrying PantheonId as anQId.
                var dbCategory = new tHE_SetItemCateg_Db
                                     {
                                             acClassif = item.code,
                                             acName = item.acName,
                                             adTimeChg = item.system_version_uts,
                                             anQId = item.PantheonId
                                         };

                pantheonCategoriesToUpdate.Add(dbCategory);
            }

            // Empty lists are still passed, so the repository decides what to do when there is
            // nothing to write.
            var idCodes = await itemRepository.ProcessItemCategoriesAsync(pantheonCategoriesToInsert, pantheonCategoriesToUpdate);

            if (idCodes == null)
            {
                dataTransferResponse.AddErrorMessage(0, "FATAL ERROR WHILE PROCESSING ITEM CATEGORIES!");
            }
            else
            {
                dataTransferResponse.InsertedRowIdCodes = idCodes;
            }

            return dataTransferResponse;
        }

        #endregion

        #region ItemType

        /// <summary>
        /// Reads a page of item types, passing true as the repository's final flag, and wraps them
        /// in a contract where only Types is filled. Null is passed on as null.
        /// </summary>
        public async Task<tRA_ItemTypesWithDeletes_DestinationContract> GetItemTypesAsync(string encryptedConnectionString, DateTime? from, DateTime? to, int? skip,
                                                                                           int? take)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);

            var itemRepository = new PantheonItemRepository(decryptedStr);
            var changeTrackingRepository = new PantheonChangeTrackingRepository(new AppConfig {ConnectionString = decryptedStr});

            // The fixed true argument plays the same role as in the category and measurement-unit
            // reads.
            var dbItemTypes = await itemRepository.GetItemTypesAsync(from, to, skip, take, true);

            if (dbItemTypes == null)
            {
                return null;
            }

            return new tRA_ItemTypesWithDeletes_DestinationContract
                       {
                               Types = dbItemTypes.Transform()
                       };
        }

        /// <summary>
        /// Looks up item types by code and maps them to tRA item type contracts. Null is passed on
        /// as null.
        /// </summary>
        public async Task<IEnumerable<tRA_SetItemType_DestinationContract>> GetItemTypesByCodesAsync(string encryptedConnectionString, IEnumerable<string> codes)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);

            var itemRepository = new PantheonItemRepository(decryptedStr);
            var dbItemTypes = await itemRepository.GetItemTypesByCodesAsync(codes);

            if (dbItemTypes == null)
            {
                return null;
            }

            return dbItemTypes.Transform();
        }

        /// <summary>
        /// Writes item types in the same way as the item and category transfers, including the
        /// error under key 0 on a null repository result.
        /// </summary>
        public async Task<DataTransferResponse> TransferItemTypesAsync(string dataLink, IEnumerable<tHE_SetItemType_DestinationContract> typesToInsert,
                                                                       IEnumerable<tHE_SetItemType_DestinationContract> typesToUpdate)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(dataLink);

            var itemRepository = new PantheonItemRepository(decryptedStr);

            var dataTransferResponse = new DataTransferResponse();

            var pantheonTypesToInsert = new List<tHE_SetItemType_Db>();
            var pantheonTypesToUpdate = new List<tHE_SetItemType_Db>();

            foreach (var item in typesToInsert)
            {
                var validationResponse = tHE_SetItemType_DestinationContract_Validator.Validate(item);

                if (validationResponse.HasErrors)
                {
                    dataTransferResponse.AddValidationResponse(item.ReferredId, validationResponse);
                    continue;
                }

                // Item type rows are built from acName, acSetOfItem, acType and the timestamp. The
                // contract's code is not copied onto the row.
                var dbType = new tHE_SetItemType_Db
                                 {
                                         acName = item.acName,
                                         adTimeChg = item.system_version_uts,
                                         acSetOfItem = item.acSetOfItem,
                                         acType = item.acType
                                 };

                pantheonTypesToInsert.Add(dbType);
            }

            foreach (var item in typesToUpdate)
            {
                var validationResponse = tHE_SetItemType_DestinationContract_Validator.Validate(item);

                if (validationResponse.HasErrors)
                {
                    dataTransferResponse.AddValidationResponse(item.ReferredId, validationResponse);
                    continue;
                }

                // Update rows add PantheonId as anQId; the remaining fields are mapped as for
                // inserts.
                var dbType = new tHE_SetItemType_Db
                                 {
                                         acName = item.acName,
                                         adTimeChg = item.system_version_uts,
                                         acSetOfItem = item.acSetOfItem,
                                         acType = item.acType,
                                         anQId = item.PantheonId
                                 };

                pantheonTypesToUpdate.Add(dbType);
            }

            // As with the other id-code transfers, a non-null result is attached unchanged to the
            // response.
            var idCodes = await itemRepository.ProcessItemTypesAsync(pantheonTypesToInsert, pantheonTypesToUpdate);

            if (idCodes == null)
            {
                dataTransferResponse.AddErrorMessage(0, "FATAL ERROR WHILE PROCESSING ITEM TYPES!");
            }
            else
            {
                dataTransferResponse.InsertedRowIdCodes = idCodes;
            }

            return dataTransferResponse;
        }

        #endregion
    
        #region MeasurementUnit

        /// <summary>
        /// Reads a page of measurement units, passing true as the repository's final flag, and
        /// wraps them in a contract where only MeasurementUnits is filled. Null is passed on as
        /// null.
        /// </summary>
        public async Task<tRA_MeasurementUnitsWithDeletes_DestinationContract> GetMeasurementUnitsAsync(string encryptedConnectionString, DateTime? from, DateTime? to,
                                                                                                        int? skip, int? take)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);

            var itemRepository = new PantheonItemRepository(decryptedStr);
            var changeTrackingRepository = new PantheonChangeTrackingRepository(new AppConfig {ConnectionString = decryptedStr});

            var dbMeasurementUnits = await itemRepository.GetMeasurementUnitsAsync(from, to, skip, take, true);

            if (dbMeasurementUnits == null)
            {
                return null;
            }

            return new tRA_MeasurementUnitsWithDeletes_DestinationContract
                       {
                               MeasurementUnits = dbMeasurementUnits.Transform()
                       };
        }

        /// <summary>
        /// Looks up measurement units by code and maps them to tRA_SetUm contracts. Null is passed
        /// on as null.
        /// </summary>
        public async Task<IEnumerable<tRA_SetUm_DestinationContract>> GetMeasurementUnitsByCodesAsync(string encryptedConnectionString, IEnumerable<string> codes)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);

            var itemRepository = new PantheonItemRepository(decryptedStr);
            var dbMeasurementUnits = await itemRepository.GetMeasurementUnitsByCodesAsync(codes);

            if (dbMeasurementUnits == null)
            {
                return null;
            }

            return dbMeasurementUnits.Transform();
        }

        /// <summary>
        /// Writes measurement units by combining two approaches. Like the tax transfer, it sends an
        /// insert to the update list when its code already exists. Like the id-code transfers, it
        /// attaches the repository's id-code data on success and reports null as a failure under
        /// key 0.
        /// </summary>
        public async Task<DataTransferResponse> TransferMeasurementUnitsAsync(string dataLink, IEnumerable<tHE_SetUm_DestinationContract> measuresToInsert,
                                                                              IEnumerable<tHE_SetUm_DestinationContract> measuresToUpdate)
        {
            var decryptedStr = PantheonEncryptor.GenerateEncryptor().Decrypt(dataLink);
            var itemRepository = new PantheonItemRepository(decryptedStr);

            var dataTransferResponse = new DataTransferResponse();

            var pantheonMeasuresToInsert = new List<tHE_SetUm_Db>();
            var pantheonMeasuresToUpdate = new List<tHE_SetUm_Db>();

            // Codes from both lists, valid or not, are gathered for a single existence lookup.
            var measureCodesList = measuresToInsert.Select(tti => tti.code).ToList();

            measureCodesList.AddRange(measuresToUpdate.Select(ttu => ttu.code));

            // Existing units are keyed by trimmed acUM. A duplicate trimmed code throws
            // ArgumentException, and a null lookup result throws ArgumentNullException.
            var dbMeasuresByCodes = (await itemRepository.GetMeasurementUnitsByCodesAsync(measureCodesList)).ToDictionary(et => et.acUM.Trim(), et => et);

            foreach (var item in measuresToInsert)
            {
                var validationResponse = tHE_SetUm_DestinationContract_Validator.Validate(item);

                if (validationResponse.HasErrors)
                {
                    dataTransferResponse.AddValidationResponse(item.ReferredId, validationResponse);
                    continue;
                }

                // Insert rows carry no anQId, even when they end up in the update list below.
                var dbMeasurementUnit = new tHE_SetUm_Db
                                 {
                                         acUM = item.code,
                                         acName = item.name,
                                         adTimeChg = item.system_version_uts
                                 };

                // The incoming code is compared untrimmed against the trimmed stored codes. If
                // "KG" is already stored, an insert of "KG" becomes an update without an anQId.
                if (dbMeasuresByCodes.ContainsKey(item.code))
                {
                    pantheonMeasuresToUpdate.Add(dbMeasurementUnit);
                }
                else
                {
                    pantheonMeasuresToInsert.Add(dbMeasurementUnit);
                }
            }

            foreach (var item in measuresToUpdate)
            {
                var validationResponse = tHE_SetUm_DestinationContract_Validator.Validate(item);

                if (validationResponse.HasErrors)
                {
                    dataTransferResponse.AddValidationResponse(item.ReferredId, validationResponse);
                    continue;
                }

                // Rows from the update list do carry PantheonId as anQId, unlike rerouted inserts.
                var dbMeasurementUnit = new tHE_SetUm_Db
                                 {
                                         acUM = item.code,
                                         acName = item.name,
                                         adTimeChg = item.system_version_uts,
                                         anQId = item.PantheonId
                                         
                                 };

                pantheonMeasuresToUpdate.Add(dbMeasurementUnit);
            }

            // Both lists go to the repository in one call, which makes the rerouting above visible
            // only through which list a row sits in.
            var idCodes = await itemRepository.ProcessMeasurementUnitsAsync(pantheonMeasuresToInsert, pantheonMeasuresToUpdate);

            if (idCodes == null)
            {
                dataTransferResponse.AddErrorMessage(0, "FATAL ERROR WHILE PROCESSING MEASUREMENT UNITS!");
            }
            else
            {
                dataTransferResponse.InsertedRowIdCodes = idCodes;
            }

            return dataTransferResponse;
        }

        #endregion

    }
}
