/*
 * Maps destination contracts for taxes, tax groups, item types, item categories, measurement
 * units, items and item parts into RC database models, and hands them to RcItemRepository. Most
 * read methods pass their arguments straight to the repository. The class keeps no state: every
 * method that touches data builds a new RcItemRepository from the connection string it is given.
 * Insert mappings stamp a fresh uid from DataUtils.GetNewUid(localSiteId), set version_uts to the
 * local DateTime.Now and take system_version_uts from the contract, with a fallback timestamp when
 * it is null. Update mappings other than tax groups carry the existing row id from the contract's
 * RcId or tax_id. Item inserts and updates expect contracts that already hold the RC ids of their
 * unit, tax group, category and type, plus a dictionary of item types keyed by acSetOfItem.
 */
using MoreLinq;
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.Repositories.RcRepositories;
using PantheonSync.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.RC
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of connection strings and sites; each
    /// call opens its own repository.
    /// </summary>
    public class RcItemManager
    {
        /// <summary>
        /// Reads tax groups by their RC ids; the list is forwarded unchanged and the repository's
        /// result is returned as is.
        /// </summary>
        internal Task<IEnumerable<tRA_SetTaxGroup>> GetTaxGroupsByIdsAsync(string rcConnectionString, List<int> ids)
        {
            return new RcItemRepository(rcConnectionString).GetTaxGroupsByIdsAsync(ids);
        }

		/// <summary>
		/// Internal variant of the code lookup that takes a List; it runs the same repository query
		/// as GetTaxGroupsByCodeAsync below.
		/// </summary>
		internal Task<IEnumerable<tRA_SetTaxGroup>> GetTaxGroupsByCodesAsync(string rcConnectionString, List<string> codes)
		{
			return new RcItemRepository(rcConnectionString).GetTaxGroupsByCodesAsync(codes);
		}

        /// <summary>
        /// Public code lookup that accepts any sequence of codes; codes are not trimmed here, so
        /// they must match the stored form.
        /// </summary>
        public Task<IEnumerable<tRA_SetTaxGroup>> GetTaxGroupsByCodeAsync(string plainTextConnectionString, IEnumerable<string> codes)
        {
            return new RcItemRepository(plainTextConnectionString).GetTaxGroupsByCodesAsync(codes);
        }

        /// <summary>
        /// Returns the taxes the repository finds for one site id.
        /// </summary>
        public Task<IEnumerable<tRA_SetTax>> GetTaxesAsync(string plainTextConnectionString, int siteId)
        {
            return new RcItemRepository(plainTextConnectionString).GetTaxesAsync(siteId);
        }

        /// <summary>
        /// Like the code lookup above, but also passes a from/to change window to the repository,
        /// which applies it.
        /// </summary>
        public Task<IEnumerable<tRA_SetTaxGroup>> GetTaxGroupsByCodeAndChangedAsync(string plainTextConnectionString, IEnumerable<string> codes, DateTime from, DateTime to)
        {
            return new RcItemRepository(plainTextConnectionString).GetTaxGroupsByCodesAndChangedAsync(codes, from, to);
        }

        /// <summary>
        /// Builds all tax group rows first, then all tax rows, and sends both lists to one
        /// InsertTaxGroups call together with a tax-code to group-code map built from
        /// taxGroupTaxes. The int returned is whatever count the repository reports. currentTime is
        /// the fallback for a group's system_version_uts.
        /// </summary>
        internal async Task<int> InsertTaxesAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetTax_DestinationContract> taxes, List<tRA_SetTax_DestinationContract> taxGroups, List<tRA_SetTaxGroupTax_DestinationContract> taxGroupTaxes)
        {
            // for inserts
            var rcTaxesToInsert = new List<tRA_SetTax>();
            var rcTaxGroupsToInsert = new List<tRA_SetTaxGroup>();

            //for fixes
            var pantheonTaxGroupCodesUsed = new List<string>();

            foreach (var taxGroup in taxGroups)
            {
                // TrimEnd removes trailing spaces, so the stored code and its two-character suffix
                // carry no padding.
                var cleanedCode = taxGroup.code.TrimEnd();
                // pantheon_code is the last two characters of the trimmed code, or the whole code
                // when it has two or fewer: "VAT22" gives "22", "A" gives "A".
                var pantheonCode = cleanedCode.Length > 2 ? cleanedCode.Substring(cleanedCode.Length - 2, 2) : cleanedCode;

                // The ref is trimmed only at the end, so leading spaces survive and can stop the
                // StartsWith check below from matching.
                var taxRef = taxGroup.tax_ref.TrimEnd(); ;
                // The ref is prefixed with the code unless it already begins with it: code "S1"
                // and ref "Standard" give "S1 Standard", while ref "S1 Standard" stays unchanged.
                if (!taxRef.StartsWith(cleanedCode))
                {
                    taxRef = cleanedCode + " " + taxRef;
                }

                // The 50-character cap is applied after the prefix, so a long ref loses its tail
                // and keeps the code at the front.
                if (taxRef.Length > 50)
                {
                    taxRef = taxRef.Substring(0, 50);
                }

                // New groups are always stored as active ("Y") under the local site; the factor is
                // narrowed from the contract's value to float.
                var rcTaxGroupToInsert = new tRA_SetTaxGroup
                {
                    code = cleanedCode,
                    is_active = "Y",
                    site_id = localSiteId,
                    tax_group_ref = taxRef,
                    tax_group_uid = DataUtils.GetNewUid(localSiteId),
                    system_version_uts = taxGroup.system_version_uts ?? currentTime,
                    version_uts = DateTime.Now,
                    factor = (float)taxGroup.factor,
                    pantheon_code = pantheonCode
                };
                rcTaxGroupsToInsert.Add(rcTaxGroupToInsert);
                pantheonTaxGroupCodesUsed.Add(rcTaxGroupToInsert.pantheon_code);
            }

            // Taxes follow the same code, suffix, prefix and 50-character rules as the groups
            // above; every tax row gets tax_type "V".
            foreach (var tax in taxes)
            {
                // Same trailing-space trim as for groups, so the code and the pantheon_code suffix
                // below match the group handling.
                var cleanedCode = tax.code.TrimEnd();
                var pantheonCode = cleanedCode.Length > 2 ? cleanedCode.Substring(cleanedCode.Length - 2, 2) : cleanedCode;

                var taxRef = tax.tax_ref.TrimEnd();
                if (!taxRef.StartsWith(cleanedCode))
				{
					taxRef = cleanedCode + " " + taxRef;
				}

                if (taxRef.Length > 50)
				{
					taxRef = taxRef.Substring(0, 50);
				}

                // A fresh uid comes from the local site id. version_uts is stamped with the local
                // clock at the moment each row is built.
                var rcTaxToInsert = new tRA_SetTax
                {
                    code = cleanedCode,
                    site_id = localSiteId,
                    tax_ref = taxRef,
                    tax_uid = DataUtils.GetNewUid(localSiteId),
                    system_version_uts = tax.system_version_uts ?? DateTime.Now,
                    version_uts = DateTime.Now,
                    pantheon_code = pantheonCode,
                    factor = (float)tax.factor,
                    tax_type = "V"
                };
                rcTaxesToInsert.Add(rcTaxToInsert);
            }

            // get inserted taxes
            var insertedTaxGroups = await new RcItemRepository(rcConnectionString).InsertTaxGroups(localSiteId, rcTaxesToInsert, rcTaxGroupsToInsert, taxGroupTaxes.ToDictionary(tgt => tgt.tax_code, tgt => tgt.tax_group_code));

            // The map passed above comes from ToDictionary, which throws if two entries share a
            // tax_code. Each tax code may therefore appear only once in taxGroupTaxes.
            return insertedTaxGroups;
        }

        /// <summary>
        /// Rebuilds tax groups and taxes as partial rows and sends them with pkChanges to a single
        /// UpdateTaxGroups call. pkChanges is not read here. Group rows hold only code, ref, factor
        /// and timestamps and no id; tax rows also hold tax_id.
        /// </summary>
        internal Task<int> UpdateTaxesAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetTax_DestinationContract> taxes, List<tRA_SetTax_DestinationContract> taxGroups, Dictionary<string, string> pkChanges)
        {
            // for updates
            var rcTaxGroupsToUpdate = new List<tRA_SetTaxGroup>();

            foreach (var taxGroup in taxGroups)
            {
                // Group refs are trimmed only at the end, as on insert.
                var taxRef = taxGroup.tax_ref.TrimEnd();
                // The comparison uses the trimmed code, so trailing spaces in the contract's code
                // do not block the match.
                if (!taxRef.StartsWith(taxGroup.code.TrimEnd()))
                {
                    taxRef = taxGroup.code.TrimEnd() + " " + taxRef;
                }

                // The cap is applied after prefixing, giving the same 50-character limit as on
                // insert.
                if (taxRef.Length > 50)
                {
                    taxRef = taxRef.Substring(0, 50);
                }

                // currentTime is the fallback when the contract has no system_version_uts;
                // version_uts takes the local clock.
                rcTaxGroupsToUpdate.Add(new tRA_SetTaxGroup
                {
                    version_uts = DateTime.Now,
                    system_version_uts = taxGroup.system_version_uts ?? currentTime,
                    factor = (float)taxGroup.factor,
                    code = taxGroup.code.TrimEnd(),
                    tax_group_ref = taxRef
                });
            }

            // Tax rows keep tax_id from the contract, so each one names the row it updates.
            var rcTaxesToUpdate = new List<tRA_SetTax>();
            foreach (var tax in taxes)
            {
                // Tax refs are trimmed at both ends here, unlike group refs, so leading spaces do
                // not stop the prefix check.
                var taxRef = tax.tax_ref.Trim();
                if (!taxRef.StartsWith(tax.code.TrimEnd()))
                {
                    taxRef = tax.code.TrimEnd() + " " + taxRef;
                }

                if (taxRef.Length > 50)
                {
                    taxRef = taxRef.Substring(0, 50);
                }

                // Same code, ref and factor mapping as for groups; system_version_uts falls back
                // to DateTime.Now when the contract has none.
                rcTaxesToUpdate.Add(new tRA_SetTax
                {
                    version_uts = DateTime.Now,
                    system_version_uts = tax.system_version_uts ?? DateTime.Now,
                    factor = (float)tax.factor,
                    code = tax.code.TrimEnd(),
                    tax_ref = taxRef,
                    tax_id = tax.tax_id
                });
            }

            // update the existing taxes
            return new RcItemRepository(rcConnectionString).UpdateTaxGroups(rcTaxGroupsToUpdate, rcTaxesToUpdate, pkChanges);
        }

        internal async Task<int> DeleteTaxesAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetTax_DestinationContract> rcTaxesToDelete)
        {
            // return the number of rcTaxesToDelete
            return rcTaxesToDelete.Count;
        }

        /// <summary>
        /// Reads item types by their RC ids; the ids are forwarded untouched.
        /// </summary>
        internal Task<IEnumerable<tRA_SetItemType>> GetItemTypesByIdsAsync(string rcConnectionString, IEnumerable<int> ids)
        {
            return new RcItemRepository(rcConnectionString).GetItemTypesByIdsAsync(ids);
        }

        /// <summary>
        /// Looks item types up by acSetOfItem values rather than by id.
        /// </summary>
        public Task<IEnumerable<tRA_SetItemType>> GetItemTypesByAcSetOfItemAsync(string plainTextConnectionString, IEnumerable<string> codes)
        {
            return new RcItemRepository(plainTextConnectionString).GetItemTypesByAcSetOfItemAsync(codes);
        }

        /// <summary>
        /// Same acSetOfItem lookup, restricted by the repository to the given from/to change
        /// window.
        /// </summary>
        public Task<IEnumerable<tRA_SetItemType>> GetItemTypesByAcSetOfItemAndChangedAsync(string plainTextConnectionString, IEnumerable<string> codes, DateTime from, DateTime to)
        {
            return new RcItemRepository(plainTextConnectionString).GetItemTypesByAcSetOfItemAndChangedAsync(codes, from, to);
        }

        /// <summary>
        /// Paged and optionally time-filtered read for one site; null skip, take, from or to are
        /// forwarded as null in that order.
        /// </summary>
        public Task<IEnumerable<tRA_SetItemType>> GetItemTypesAsync(string plainTextConnectionString, int localSiteId, int? skip, int? take, DateTime? from, DateTime? to)
        {
            return new RcItemRepository(plainTextConnectionString).GetItemTypesAsync(localSiteId, skip, take, from, to);
        }

        /// <summary>
        /// Builds one row per contract with a new uid and timestamps, copying acName, acSetOfItem
        /// and acType untrimmed, then inserts them in a single repository call. The row itself gets
        /// no site_id; localSiteId goes to the repository separately.
        /// </summary>
        internal Task<int> InsertItemTypesAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetItemType_DestinationContract> itemTypes)
        {
            var itemTypesToInsert = new List<tRA_SetItemType>();

            foreach (var itemType in itemTypes)
            {
                // system_version_uts falls back to currentTime; PantheonId is carried over so the
                // row stays linked to its source record.
                var itemTypeToInsert = new tRA_SetItemType
                {
                    setItemType_uid = DataUtils.GetNewUid(localSiteId),
                    acName = itemType.acName,
                    acSetOfItem = itemType.acSetOfItem,
                    acType = itemType.acType,
                    system_version_uts = itemType.system_version_uts ?? currentTime,
                    version_uts = DateTime.Now,
                    PantheonId = itemType.PantheonId
                };

                itemTypesToInsert.Add(itemTypeToInsert);
            }

            return new RcItemRepository(rcConnectionString).InsertItemTypes(localSiteId, itemTypesToInsert);
        }

        /// <summary>
        /// Each row is keyed by setItemType_id taken from the contract's RcId. No uid is set, so
        /// the existing row keeps its own.
        /// </summary>
        internal Task<int> UpdateItemTypesAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetItemType_DestinationContract> itemTypes)
        {
            var itemTypesToUpdate = new List<tRA_SetItemType>();

            foreach (var itemType in itemTypes)
            {
                var itemTypeToUpdate = new tRA_SetItemType
                {
                    acType = itemType.acType,
                    acName = itemType.acName,
                    system_version_uts = itemType.system_version_uts ?? currentTime,
                    version_uts = DateTime.Now,
                    acSetOfItem = itemType.acSetOfItem,
                    setItemType_id = itemType.RcId
                };

                itemTypesToUpdate.Add(itemTypeToUpdate);
            }

            return new RcItemRepository(rcConnectionString).UpdateItemTypes(itemTypesToUpdate);
        }

        internal async Task<int> DeleteItemTypesAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetItemType_DestinationContract> rcItemTypesToDelete)
        {
            // return the number of rcItemTypesToDelete
            return rcItemTypesToDelete.Count;
        }

        /// <summary>
        /// Waits for the repository result and trims trailing spaces from each category code before
        /// returning the same objects.
        /// </summary>
        public async Task<IEnumerable<tRA_SetItemCateg>> GetItemCategoriesByIdsAsync(string rcConnectionString, IEnumerable<int> ids)
        {
            var itemCategories = await new RcItemRepository(rcConnectionString).GetItemCategoriesByIdsAsync(ids);

            // The trim changes the returned objects themselves, so callers see codes without
            // trailing padding.
            foreach (var itemCategory in itemCategories)
            {
                itemCategory.code = itemCategory.code.TrimEnd();
            }

            return itemCategories;
        }

        /// <summary>
        /// Same trailing-space trim as the id lookup, applied to categories found by code.
        /// </summary>
        public async Task<IEnumerable<tRA_SetItemCateg>> GetItemCategoriesByCodeAsync(string plainTextConnectionString, IEnumerable<string> codes)
        {
            var itemCategories = await new RcItemRepository(plainTextConnectionString).GetItemCategoriesByCodeAsync(codes);

            foreach (var itemCategory in itemCategories)
            {
                itemCategory.code = itemCategory.code.TrimEnd();
            }

            return itemCategories;
        }

        /// <summary>
        /// Unlike the two lookups above, this paged read returns codes exactly as the repository
        /// gives them, with no trimming.
        /// </summary>
        public Task<IEnumerable<tRA_SetItemCateg>> GetItemCategoriesAsync(string plainTextConnectionString, int localSiteId, int? skip, int? take, DateTime? from, DateTime? to)
        {
            return new RcItemRepository(plainTextConnectionString).GetItemCategoriesAsync(localSiteId, skip, take, from, to);
        }

        /// <summary>
        /// Maps each category to a new row with a fresh uid, the local site id and no product
        /// group, then inserts them in one call.
        /// </summary>
        internal Task<int> InsertItemCategories(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetItemCateg_DestinationContract> categories)
        {
            var itemCategoriesToInsert = new List<tRA_SetItemCateg>();

            foreach (var category in categories)
            {
                // When acName is null, empty or whitespace, the name falls back to the trimmed
                // code: acName "  " with code "CAT1  " gives name "CAT1".
                itemCategoriesToInsert.Add(new tRA_SetItemCateg
                {
                    product_category_uid = DataUtils.GetNewUid(localSiteId),
                    site_id = localSiteId,
                    name = String.IsNullOrWhiteSpace(category.acName) ? category.code.TrimEnd() : category.acName,
                    version_uts = System.DateTime.Now,
                    system_version_uts = category.system_version_uts ?? currentTime, 
                    code = category.code.TrimEnd(),
                    product_group_id = null,
                    PantheonId = category.PantheonId
                });
            }

            return new RcItemRepository(rcConnectionString).InsertItemCategories(localSiteId, itemCategoriesToInsert);
        }

        /// <summary>
        /// Updates categories by product_category_id taken from RcId, using the same name fallback
        /// and code trim as on insert.
        /// </summary>
        internal Task<int> UpdateItemCategoriesAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetItemCateg_DestinationContract> categories)
        {
            var itemCategoriesToUpdate = new List<tRA_SetItemCateg>();

            foreach (var category in categories)
            {
                itemCategoriesToUpdate.Add(new tRA_SetItemCateg
                {
                    name = String.IsNullOrWhiteSpace(category.acName) ? category.code.TrimEnd() : category.acName,
                    version_uts = DateTime.Now,
                    system_version_uts = category.system_version_uts ?? currentTime,
                    code = category.code.TrimEnd(),
                    product_category_id = category.RcId
                });
            }

            return new RcItemRepository(rcConnectionString).UpdateItemCategories(itemCategoriesToUpdate);
        }

        internal async Task<int> DeleteItemCategoriesAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetItemCateg_DestinationContract> rcCategoriesToDelete)
        {
            // return the number of rcCategoriesToDelete
            return rcCategoriesToDelete.Count;
        }

        /// <summary>
        /// Reads measurement units by their RC ids.
        /// </summary>
        internal Task<IEnumerable<tRA_SetUm>> GetMeasurementUnitsByIdsAsync(string rcConnectionString, IEnumerable<int> ids)
        {
            return new RcItemRepository(rcConnectionString).GetMeasurementUnitsByIdsAsync(ids);
        }

        /// <summary>
        /// Looks up measurement units by code; the codes are passed untrimmed.
        /// </summary>
        public Task<IEnumerable<tRA_SetUm>> GetMeasurementUnitsByCodesAsync(string plainTextConnectionString, IEnumerable<string> codes)
        {
            return new RcItemRepository(plainTextConnectionString).GetMeasurementUnitsByCodesAsync(codes);
        }

        /// <summary>
        /// Code lookup limited by the repository to rows inside the from/to window.
        /// </summary>
        public Task<IEnumerable<tRA_SetUm>> GetMeasurementUnitsByCodesAndChangedAsync(string plainTextConnectionString, IEnumerable<string> codes, DateTime from, DateTime to)
        {
            return new RcItemRepository(plainTextConnectionString).GetMeasurementUnitsByCodesAndChangedAsync(codes, from, to);
        }

        /// <summary>
        /// Paged and optionally time-filtered read of one site's measurement units.
        /// </summary>
        public Task<IEnumerable<tRA_SetUm>> GetMeasurementUnitsAsync(string plainTextConnectionString, int localSiteId, int? skip, int? take, DateTime? from, DateTime? to)
        {
            return new RcItemRepository(plainTextConnectionString).GetMeasurementUnitsAsync(localSiteId, skip, take, from, to);
        }

        /// <summary>
        /// Each unit is inserted with a fixed unit string and a quantity of 1.
        /// </summary>
        internal Task<int> InsertMeasurementUnitsAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetUm_DestinationContract> mus)
        {
            var measurementUnitsToInsert = new List<tRA_SetUm>();

            foreach (var mu in mus)
            {
                // measure_ref keeps the raw code while code is trimmed: code "KG  " gives
                // measure_ref "KG  " and code "KG".
                measurementUnitsToInsert.Add(new tRA_SetUm
                {
                    measure_uid = DataUtils.GetNewUid(localSiteId),
                    measure_ref = mu.code,
                    site_id = localSiteId,
                    name = mu.name,
                    unit = "kom",
                    quantity = 1,
                    version_uts = System.DateTime.Now,
                    system_version_uts = mu.system_version_uts ?? currentTime,
                    code = mu.code.TrimEnd(),
                    PantheonId = mu.PantheonId
                });
            }

            return new RcItemRepository(rcConnectionString).InsertMeasurementUnits(localSiteId, measurementUnitsToInsert);
        }

        /// <summary>
        /// Update rows carry measure_id from RcId and copy the raw code into both code and
        /// measure_ref, with no trimming. Unit and quantity are not set here.
        /// </summary>
        internal Task<int> UpdateMeasurementUnitsAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetUm_DestinationContract> mus)
        {
            var measurementUnitsToUpdate = new List<tRA_SetUm>();

            foreach (var mu in mus)
            {
                measurementUnitsToUpdate.Add(
                    new tRA_SetUm
                    {
                        code = mu.code,
                        name = mu.name,
                        version_uts = System.DateTime.Now,
                        system_version_uts = mu.system_version_uts ?? currentTime,
                        measure_ref = mu.code,
                        measure_id = mu.RcId
                    });
            }

            return new RcItemRepository(rcConnectionString).UpdateMeasurementUnits(measurementUnitsToUpdate);
        }

        internal async Task<int> DeleteMeasurementUnitsAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetUm_DestinationContract> rcMeasurementUnitsToDelete)
        {
            // return the number of rcMeasurementUnitsToDelete
            return rcMeasurementUnitsToDelete.Count;
        }

        /// <summary>
        /// Looks up items by code; these read methods pass their arguments straight to the
        /// repository.
        /// </summary>
        public Task<IEnumerable<tRA_SetItem>> GetItemsByCodeAsync(string plainTextConnectionString, IEnumerable<string> codes)
        {
            return new RcItemRepository(plainTextConnectionString).GetItemsByCodeAsync(codes);
        }

        public Task<IEnumerable<tRA_SetItem>> GetItemsByIdsAsync(string plainTextConnectionString, IEnumerable<int> ids)
        {
            return new RcItemRepository(plainTextConnectionString).GetItemsByIdsAsync(ids);
        }

        /// <summary>
        /// from and to come before skip and take here, which is the reverse of the item type and
        /// category reads; the repository receives them in this order.
        /// </summary>
        public Task<IEnumerable<tRA_SetItem>> GetItemsAsync(string plainTextConnectionString, int localSiteId, DateTime? from = null, DateTime? to = null, int? skip = null, int? take = null)
        {
            return new RcItemRepository(plainTextConnectionString).GetItemsAsync(localSiteId, from, to, skip, take);
        }

        /// <summary>
        /// Returns id/code pairs for a site, optionally paged.
        /// </summary>
        public Task<IEnumerable<ItemIdCodeData>> GetItemIdCodeDataAsync(string plainTextConnectionString, int localSiteId, int? skip = null, int? take = null)
        {
            return new RcItemRepository(plainTextConnectionString).GetItemIdCodeDataAsync(localSiteId, skip, take);
        }

        /// <summary>
        /// Id/code pairs limited to the given item codes within one site.
        /// </summary>
        public Task<IEnumerable<ItemIdCodeData>> GetItemIdCodeDataByItemCodesAsync(string plainTextConnectionString, int localSiteId, IEnumerable<string> itemCodes)
        {
            return new RcItemRepository(plainTextConnectionString).GetItemIdCodeDataByItemCodesAsync(localSiteId, itemCodes);
        }

        /// <summary>
        /// Returns the item part rows that belong to the given item ids.
        /// </summary>
        public Task<IEnumerable<tRA_SetProdSt>> GetItemPartsByItemIdsAsync(string plainTextConnectionString, IEnumerable<int> itemIds)
        {
            return new RcItemRepository(plainTextConnectionString).GetItemPartsByItemIdsAsync(itemIds);
        }

        /// <summary>
        /// Maps each item contract to a new row and inserts them all in one call. Warehouse
        /// tracking and the composite flag come from the item's type, looked up in paItemTypes by
        /// the untrimmed tHE_SetItem_acSetOfItem; a missing key throws KeyNotFoundException.
        /// </summary>
        internal Task<int> InsertItemsAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetItem_DestinationContract> items, Dictionary<string, tRA_SetItemType_DestinationContract> paItemTypes)
        {
            var itemsToInsert = new List<tRA_SetItem>();
            // The contract must already hold the RC ids of its unit, tax group, category and type;
            // they are copied as is.
            foreach (var paItem in items)
            {
                // is_track_warehouse is "Y" only for type "B", and is_composite is "Y" only for
                // "G" or "H". A type "H" item therefore gets is_composite "Y" and
                // is_track_warehouse "N". A blank name falls back to the trimmed code, otherwise
                // it goes through SqlParameterHelper.EscapeSingleQuotes. A null price_commission
                // becomes 0.
                var itemToInsert = new tRA_SetItem
                {
                    product_uid = DataUtils.GetNewUid(localSiteId),
                    site_id = localSiteId,
                    measure_id = paItem.RcMeasurementUnitId,
                    tax_group_id = paItem.RcTaxGroupId,
                    product_category_id = paItem.RcCategoryId,
                    picture_id = null,
                    name = String.IsNullOrWhiteSpace(paItem.name) ? paItem.code.TrimEnd() : SqlParameterHelper.EscapeSingleQuotes(paItem.name),
                    price = paItem.price,
                    price_fee = paItem.price_fee,
                    price_with_tax = paItem.price_with_tax,
                    price_commission = paItem.price_commission ?? 0,
                    min_stock = paItem.min_stock,
                    is_track_warehouse = paItemTypes[paItem.tHE_SetItem_acSetOfItem].acType == "B" ? "Y" : "N",
                    is_whole = "Y",
                    is_composite = new[] { "G", "H" }.Contains(paItemTypes[paItem.tHE_SetItem_acSetOfItem].acType) ? "Y" : "N",
                    is_for_sale = paItem.is_for_sale,
                    upc_code = paItem.upc_code == null ? null : paItem.upc_code.TrimEnd(),
                    version_uts = System.DateTime.Now,
                    system_version_uts = paItem.system_version_uts ?? currentTime,
                    code = paItem.code.TrimEnd(),
                    is_active = paItem.is_active,
                    default_quantity = paItem.default_quantity,
                    is_scale = paItem.is_scale,
                    setItemType_id = paItem.RcTypeId,
                    anPrice = paItem.anprice,
                    PantheonId = paItem.PantheonId
                };

                itemsToInsert.Add(itemToInsert);
            }

            return new RcItemRepository(rcConnectionString).InsertItems(localSiteId, itemsToInsert);
        }

        /// <summary>
        /// Same mapping as the insert, keyed by product_id from RcId. Here both the dictionary key
        /// and the acType are trimmed before lookup and comparison, so paItemTypes must be keyed by
        /// trimmed acSetOfItem values.
        /// </summary>
        internal Task<int> UpdateItemsAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetItem_DestinationContract> items, Dictionary<string, tRA_SetItemType_DestinationContract> paItemTypes)
        {
            var itemsToUpdate = new List<tRA_SetItem>();
            foreach (var paItem in items)
            {
                // code is copied untrimmed and site_id comes from the contract rather than
                // localSiteId; is_whole is not set on update.
                var itemToUpdate = new tRA_SetItem
                {
                    product_id = paItem.RcId,
                    measure_id = paItem.RcMeasurementUnitId,
                    tax_group_id = paItem.RcTaxGroupId,
                    product_category_id = paItem.RcCategoryId,
                    name = String.IsNullOrWhiteSpace(paItem.name) ? paItem.code.TrimEnd() : SqlParameterHelper.EscapeSingleQuotes(paItem.name),
                    price = paItem.price,
                    price_fee = paItem.price_fee,
                    price_with_tax = paItem.price_with_tax,
                    price_commission = paItem.price_commission ?? 0,
                    min_stock = paItem.min_stock,
                    is_for_sale = paItem.is_for_sale,
                    upc_code = paItem.upc_code == null ? null : paItem.upc_code.TrimEnd(),
                    version_uts = System.DateTime.Now,
                    system_version_uts = paItem.system_version_uts ?? currentTime,
                    is_active = paItem.is_active,
                    default_quantity = paItem.default_quantity,
                    is_scale = paItem.is_scale,
                    setItemType_id = paItem.RcTypeId,
                    is_composite = new[] { "G", "H" }.Contains(paItemTypes[paItem.tHE_SetItem_acSetOfItem.TrimEnd()].acType.TrimEnd()) ? "Y" : "N",
                    is_track_warehouse = paItemTypes[paItem.tHE_SetItem_acSetOfItem.TrimEnd()].acType.TrimEnd() == "B" ? "Y" : "N",
                    anPrice = paItem.anprice,
                    code = paItem.code,
                    site_id = paItem.site_id
                };

                itemsToUpdate.Add(itemToUpdate);
            }

            return new RcItemRepository(rcConnectionString).UpdateItems(itemsToUpdate);
        }

        /// <summary>
        /// Removes items by marking them inactive instead of deleting rows: each entry becomes a
        /// partial row with product_id, timestamps, site_id and is_active "N", passed to
        /// UpdateItems.
        /// </summary>
        internal Task<int> DeleteItemsAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_SetItem_DestinationContract> rcItemsToDelete)
        {
            var itemsToDelete = new List<tRA_SetItem>();

            foreach (var paItem in rcItemsToDelete)
            {
                // system_version_uts falls back to currentTime, matching the other item mappings.
                var itemToDelete = new tRA_SetItem
                {
                    product_id = paItem.RcId,
                    version_uts = System.DateTime.Now,
                    system_version_uts = paItem.system_version_uts ?? currentTime,
                    is_active = "N",
                    site_id = paItem.site_id
                }; // set active = N

                itemsToDelete.Add(itemToDelete);
            }

            return new RcItemRepository(rcConnectionString).UpdateItems(itemsToDelete);
        }

        /// <summary>
        /// Sends the insert, update and delete lists of item parts to the repository in one call,
        /// with the local site id, and returns its count.
        /// </summary>
        internal Task<int> ProcessItemPartsAsync(string rcConnectionString, int localSiteId, List<tRA_SetProdSt> itemPartsToInsert, List<tRA_SetProdSt> itemPartsToUpdate, List<tRA_SetProdSt> itemPartsToDelete)
        {
            return new RcItemRepository(rcConnectionString).ProcessItemPartsAsync(localSiteId, itemPartsToInsert, itemPartsToUpdate, itemPartsToDelete);
        }

        /// <summary>
        /// Forwards to the repository's FixTaxesAndGroups for the given site; unlike the other
        /// write methods, it returns a plain Task with no count.
        /// </summary>
        internal Task FixTaxesAndGroups(string rcConnectionString, int localSiteId)
        {
            return new RcItemRepository(rcConnectionString).FixTaxesAndGroups(localSiteId);
        }
    }
}
