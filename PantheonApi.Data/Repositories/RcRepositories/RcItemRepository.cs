using Dapper;
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.Repositories.Queries;
using PantheonApi.Data.Repositories.RcRepositories.Master;
using PantheonSync.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.RcRepositories
{
    public class RcItemRepository
    {
        private readonly string _connectionString;

        private const string _CHANGED_AND_SUFIX = " AND (@from IS NULL OR [system_version_uts] > @from) AND (@to IS NULL OR [system_version_uts] <= @to) ";
        private const string _INSERT_DATA_MAPPING_QUERY = " INSERT INTO [dbo].[tRA_SyncDataMapping] ([table_name],[local_id],[pantheon_id]) VALUES ('{0}', SCOPE_IDENTITY(), @PantheonId); ";

        private const string _TAX_GROUPS_SELECT_PREFIX = @"
            SELECT tg.[tax_group_id],tg.[tax_group_uid],tg.[tax_group_ref],tg.[site_id],tg.[is_active],tg.[version_uts],tg.[code],tg.[pantheon_code],tg.[system_version_uts],
                (SELECT SUM(t.[factor]) FROM [dbo].[tRA_SetTaxGroupTax] tgt JOIN [dbo].[tRA_SetTax] t ON t.[tax_id] = tgt.[tax_id] WHERE tgt.[tax_group_id] = tg.[tax_group_id]) AS [factor]
            FROM [dbo].[tRA_SetTaxGroup] tg ";
        private const string _TAXES_SELECT_PREFIX = @"
            SELECT [tax_id],[tax_uid],[tax_ref],[site_id],[factor_old],[tax_type],[system_version_uts],[version_uts],[code],[pantheon_code],[factor]
            FROM [dbo].[tRA_SetTax] ";
        private const string _ITEM_TYPES_SELECT_PREFIX = @"
            SELECT [setItemType_id],[setItemType_uid],[acName],[acSetOfItem],[acType],[version_uts],[system_version_uts]
            FROM [dbo].[tRA_SetItemType] ";
        private const string _ITEM_CATEGORIES_SELECT_PREFIX = @"
            SELECT [product_category_id],[product_category_uid],[product_group_id],[site_id],[code],[name],[version_uts],[system_version_uts]
            FROM [dbo].[tRA_SetItemCateg] ";
        private const string _MEASUREMENT_UNITS_SELECT_PREFIX = @"
            SELECT [measure_id],[measure_uid],[measure_ref],[site_id],[name],[unit],[quantity],[version_uts],[system_version_uts],[code]
            FROM [dbo].[tRA_SetUM] ";
        private const string _ITEMS_SELECT_PREFIX = @"
            SELECT [product_id],[product_uid],[site_id],[code],[name],[measure_id],[tax_group_id],[product_category_id],[setItemType_id],[picture_id],[price],[price_fee],
                [price_with_tax],[price_commission],[anPrice],[min_stock],[default_quantity],[upc_code],[is_active],[is_scale],[is_whole],[is_composite],[is_for_sale],
                [is_track_warehouse],[version_uts],[system_version_uts]
            FROM [dbo].[tRA_SetItem] ";

        public RcItemRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        #region Taxes
        public Task<IEnumerable<tRA_SetTaxGroup>> GetTaxGroupsByIdsAsync(List<int> ids)
        {
            return QueryAsync<tRA_SetTaxGroup>(_TAX_GROUPS_SELECT_PREFIX + " WHERE tg.[tax_group_id] IN @ids ", new { ids }, "tRA_SetTaxGroup by ids");
        }

        public Task<IEnumerable<tRA_SetTaxGroup>> GetTaxGroupsByCodesAsync(IEnumerable<string> codes)
        {
            return QueryAsync<tRA_SetTaxGroup>(_TAX_GROUPS_SELECT_PREFIX + " WHERE tg.[code] IN @codes ", new { codes }, "tRA_SetTaxGroup by codes");
        }

        public Task<IEnumerable<tRA_SetTaxGroup>> GetTaxGroupsByCodesAndChangedAsync(IEnumerable<string> codes, DateTime from, DateTime to)
        {
            return QueryAsync<tRA_SetTaxGroup>(_TAX_GROUPS_SELECT_PREFIX + " WHERE tg.[code] IN @codes OR (tg.[system_version_uts] > @from AND tg.[system_version_uts] <= @to) ", new { codes, from, to }, "tRA_SetTaxGroup by codes and changed");
        }

        public Task<IEnumerable<tRA_SetTax>> GetTaxesAsync(int siteId)
        {
            return QueryAsync<tRA_SetTax>(_TAXES_SELECT_PREFIX + " WHERE [site_id] = @siteId ", new { siteId }, "tRA_SetTax");
        }

        // Groups first, then each tax with its link to the group of its code (taxCodeToGroupCode) and its Pantheon tax mapping.
        public Task<int> InsertTaxGroups(int siteId, List<tRA_SetTax> taxes, List<tRA_SetTaxGroup> taxGroups, Dictionary<string, string> taxCodeToGroupCode)
        {
            return ExecuteAsync(async conn =>
            {
                var groupIds = new Dictionary<string, int>();
                foreach (var taxGroup in taxGroups)
                {
                    groupIds[taxGroup.code] = await conn.ExecuteScalarAsync<int>(@"
                        INSERT INTO [dbo].[tRA_SetTaxGroup] ([tax_group_uid],[tax_group_ref],[site_id],[is_active],[version_uts],[code],[pantheon_code],[system_version_uts])
                        VALUES (@tax_group_uid,@tax_group_ref,@site_id,@is_active,@version_uts,@code,@pantheon_code,@system_version_uts); SELECT SCOPE_IDENTITY(); ", taxGroup);
                }

                foreach (var tax in taxes)
                {
                    var taxId = await conn.ExecuteScalarAsync<int>(@"
                        INSERT INTO [dbo].[tRA_SetTax] ([tax_uid],[tax_ref],[site_id],[tax_type],[system_version_uts],[version_uts],[code],[pantheon_code],[factor])
                        VALUES (@tax_uid,@tax_ref,@site_id,@tax_type,@system_version_uts,@version_uts,@code,@pantheon_code,@factor); SELECT SCOPE_IDENTITY(); ", tax);

                    string groupCode;
                    if (taxCodeToGroupCode.TryGetValue(tax.code, out groupCode) && groupIds.ContainsKey(groupCode))
                    {
                        await conn.ExecuteAsync(@"
                            INSERT INTO [dbo].[tRA_SetTaxGroupTax] ([tax_group_id],[tax_id]) VALUES (@taxGroupId, @taxId);
                            INSERT INTO [dbo].[tRA_SyncTaxesMapping] ([tax_id],[tax_group_id],[pantheon_code]) VALUES (@taxId, @taxGroupId, @pantheonCode); ",
                            new { taxGroupId = groupIds[groupCode], taxId, pantheonCode = tax.pantheon_code });
                    }
                }

                return taxGroups.Count;
            }, "inserting tax groups");
        }

        // pkChanges: old code -> new code of the groups and taxes whose code changed in Pantheon.
        public Task<int> UpdateTaxGroups(List<tRA_SetTaxGroup> taxGroups, List<tRA_SetTax> taxes, Dictionary<string, string> pkChanges)
        {
            return ExecuteAsync(async conn =>
            {
                var changes = pkChanges.Select(change => new { oldCode = change.Key, newCode = change.Value }).ToList();
                await conn.ExecuteAsync(" UPDATE [dbo].[tRA_SetTaxGroup] SET [code] = @newCode WHERE [code] = @oldCode; UPDATE [dbo].[tRA_SetTax] SET [code] = @newCode WHERE [code] = @oldCode; ", changes);

                return await conn.ExecuteAsync(@" UPDATE [dbo].[tRA_SetTaxGroup] SET [tax_group_ref] = @tax_group_ref,[version_uts] = @version_uts,[system_version_uts] = @system_version_uts WHERE [code] = @code; ", taxGroups)
                    + await conn.ExecuteAsync(@" UPDATE [dbo].[tRA_SetTax] SET [code] = @code,[tax_ref] = @tax_ref,[factor] = @factor,[version_uts] = @version_uts,[system_version_uts] = @system_version_uts WHERE [tax_id] = @tax_id; ", taxes);
            }, "updating tax groups");
        }

        // A tax that belongs to no group is linked to the site's group of the same Pantheon code.
        public Task FixTaxesAndGroups(int siteId)
        {
            return ExecuteAsync(conn => conn.ExecuteAsync(@"
                INSERT INTO [dbo].[tRA_SetTaxGroupTax] ([tax_group_id],[tax_id])
                SELECT tg.[tax_group_id], t.[tax_id]
                FROM [dbo].[tRA_SetTax] t
                JOIN [dbo].[tRA_SetTaxGroup] tg ON tg.[site_id] = t.[site_id] AND tg.[pantheon_code] = t.[pantheon_code]
                WHERE t.[site_id] = @siteId AND NOT EXISTS (SELECT 1 FROM [dbo].[tRA_SetTaxGroupTax] tgt WHERE tgt.[tax_id] = t.[tax_id]); ", new { siteId }), "fixing taxes and groups");
        }
        #endregion

        #region Item types
        public Task<IEnumerable<tRA_SetItemType>> GetItemTypesByIdsAsync(IEnumerable<int> ids)
        {
            return QueryAsync<tRA_SetItemType>(_ITEM_TYPES_SELECT_PREFIX + " WHERE [setItemType_id] IN @ids ", new { ids }, "tRA_SetItemType by ids");
        }

        public Task<IEnumerable<tRA_SetItemType>> GetItemTypesByAcSetOfItemAsync(IEnumerable<string> codes)
        {
            return QueryAsync<tRA_SetItemType>(_ITEM_TYPES_SELECT_PREFIX + " WHERE [acSetOfItem] IN @codes ", new { codes }, "tRA_SetItemType by codes");
        }

        public Task<IEnumerable<tRA_SetItemType>> GetItemTypesByAcSetOfItemAndChangedAsync(IEnumerable<string> codes, DateTime from, DateTime to)
        {
            return QueryAsync<tRA_SetItemType>(_ITEM_TYPES_SELECT_PREFIX + " WHERE [acSetOfItem] IN @codes OR ([system_version_uts] > @from AND [system_version_uts] <= @to) ", new { codes, from, to }, "tRA_SetItemType by codes and changed");
        }

        public Task<IEnumerable<tRA_SetItemType>> GetItemTypesAsync(int siteId, int? skip, int? take, DateTime? from, DateTime? to)
        {
            return QueryAsync<tRA_SetItemType>(_ITEM_TYPES_SELECT_PREFIX + " WHERE [site_id] = @siteId " + _CHANGED_AND_SUFIX + " ORDER BY [setItemType_id] ASC " + SkipTake(skip, take), new { siteId, skip, take, from, to }, "tRA_SetItemType");
        }

        public Task<int> InsertItemTypes(int siteId, List<tRA_SetItemType> itemTypes)
        {
            return InsertAsync(@"
                INSERT INTO [dbo].[tRA_SetItemType] ([setItemType_uid],[site_id],[acName],[acSetOfItem],[acType],[version_uts],[system_version_uts])
                VALUES (@setItemType_uid,@siteId,@acName,@acSetOfItem,@acType,@version_uts,@system_version_uts); ", "tRA_SetItemType",
                itemTypes.Select(t => new { t.setItemType_uid, siteId, t.acName, t.acSetOfItem, t.acType, t.version_uts, t.system_version_uts, t.PantheonId }));
        }

        public Task<int> UpdateItemTypes(List<tRA_SetItemType> itemTypes)
        {
            return ExecuteAsync(conn => conn.ExecuteAsync(@"
                UPDATE [dbo].[tRA_SetItemType] SET [acName] = @acName,[acSetOfItem] = @acSetOfItem,[acType] = @acType,[version_uts] = @version_uts,[system_version_uts] = @system_version_uts
                WHERE [setItemType_id] = @setItemType_id; ", itemTypes), "updating item types");
        }
        #endregion

        #region Item categories
        public Task<IEnumerable<tRA_SetItemCateg>> GetItemCategoriesByIdsAsync(IEnumerable<int> ids)
        {
            return QueryAsync<tRA_SetItemCateg>(_ITEM_CATEGORIES_SELECT_PREFIX + " WHERE [product_category_id] IN @ids ", new { ids }, "tRA_SetItemCateg by ids");
        }

        public Task<IEnumerable<tRA_SetItemCateg>> GetItemCategoriesByCodeAsync(IEnumerable<string> codes)
        {
            return QueryAsync<tRA_SetItemCateg>(_ITEM_CATEGORIES_SELECT_PREFIX + " WHERE [code] IN @codes ", new { codes }, "tRA_SetItemCateg by codes");
        }

        public Task<IEnumerable<tRA_SetItemCateg>> GetItemCategoriesAsync(int siteId, int? skip, int? take, DateTime? from, DateTime? to)
        {
            return QueryAsync<tRA_SetItemCateg>(_ITEM_CATEGORIES_SELECT_PREFIX + " WHERE [site_id] = @siteId " + _CHANGED_AND_SUFIX + " ORDER BY [product_category_id] ASC " + SkipTake(skip, take), new { siteId, skip, take, from, to }, "tRA_SetItemCateg");
        }

        public Task<int> InsertItemCategories(int siteId, List<tRA_SetItemCateg> categories)
        {
            return InsertAsync(@"
                INSERT INTO [dbo].[tRA_SetItemCateg] ([product_category_uid],[product_group_id],[site_id],[code],[name],[version_uts],[system_version_uts])
                VALUES (@product_category_uid,@product_group_id,@site_id,@code,@name,@version_uts,@system_version_uts); ", "tRA_SetItemCateg", categories);
        }

        public Task<int> UpdateItemCategories(List<tRA_SetItemCateg> categories)
        {
            return ExecuteAsync(conn => conn.ExecuteAsync(@"
                UPDATE [dbo].[tRA_SetItemCateg] SET [code] = @code,[name] = @name,[version_uts] = @version_uts,[system_version_uts] = @system_version_uts
                WHERE [product_category_id] = @product_category_id; ", categories), "updating item categories");
        }
        #endregion

        #region Measurement units
        public Task<IEnumerable<tRA_SetUm>> GetMeasurementUnitsByIdsAsync(IEnumerable<int> ids)
        {
            return QueryAsync<tRA_SetUm>(_MEASUREMENT_UNITS_SELECT_PREFIX + " WHERE [measure_id] IN @ids ", new { ids }, "tRA_SetUM by ids");
        }

        public Task<IEnumerable<tRA_SetUm>> GetMeasurementUnitsByCodesAsync(IEnumerable<string> codes)
        {
            return QueryAsync<tRA_SetUm>(_MEASUREMENT_UNITS_SELECT_PREFIX + " WHERE [code] IN @codes ", new { codes }, "tRA_SetUM by codes");
        }

        public Task<IEnumerable<tRA_SetUm>> GetMeasurementUnitsByCodesAndChangedAsync(IEnumerable<string> codes, DateTime from, DateTime to)
        {
            return QueryAsync<tRA_SetUm>(_MEASUREMENT_UNITS_SELECT_PREFIX + " WHERE [code] IN @codes OR ([system_version_uts] > @from AND [system_version_uts] <= @to) ", new { codes, from, to }, "tRA_SetUM by codes and changed");
        }

        public Task<IEnumerable<tRA_SetUm>> GetMeasurementUnitsAsync(int siteId, int? skip, int? take, DateTime? from, DateTime? to)
        {
            return QueryAsync<tRA_SetUm>(_MEASUREMENT_UNITS_SELECT_PREFIX + " WHERE [site_id] = @siteId " + _CHANGED_AND_SUFIX + " ORDER BY [measure_id] ASC " + SkipTake(skip, take), new { siteId, skip, take, from, to }, "tRA_SetUM");
        }

        public Task<int> InsertMeasurementUnits(int siteId, List<tRA_SetUm> measurementUnits)
        {
            return InsertAsync(@"
                INSERT INTO [dbo].[tRA_SetUM] ([measure_uid],[measure_ref],[site_id],[name],[unit],[quantity],[version_uts],[system_version_uts],[code],[pantheon_code])
                VALUES (@measure_uid,@measure_ref,@site_id,@name,@unit,@quantity,@version_uts,@system_version_uts,@code,@code); ", "tRA_SetUM", measurementUnits);
        }

        public Task<int> UpdateMeasurementUnits(List<tRA_SetUm> measurementUnits)
        {
            return ExecuteAsync(conn => conn.ExecuteAsync(@"
                UPDATE [dbo].[tRA_SetUM] SET [code] = @code,[pantheon_code] = @code,[measure_ref] = @measure_ref,[name] = @name,[version_uts] = @version_uts,[system_version_uts] = @system_version_uts
                WHERE [measure_id] = @measure_id; ", measurementUnits), "updating measurement units");
        }
        #endregion

        #region Items and item parts
        public Task<IEnumerable<tRA_SetItem>> GetItemsByCodeAsync(IEnumerable<string> codes)
        {
            return QueryAsync<tRA_SetItem>(_ITEMS_SELECT_PREFIX + " WHERE [code] IN @codes ", new { codes }, "tRA_SetItem by codes");
        }

        public Task<IEnumerable<tRA_SetItem>> GetItemsByIdsAsync(IEnumerable<int> ids)
        {
            return QueryAsync<tRA_SetItem>(_ITEMS_SELECT_PREFIX + " WHERE [product_id] IN @ids ", new { ids }, "tRA_SetItem by ids");
        }

        public Task<IEnumerable<tRA_SetItem>> GetItemsAsync(int siteId, DateTime? from, DateTime? to, int? skip, int? take)
        {
            return QueryAsync<tRA_SetItem>(_ITEMS_SELECT_PREFIX + " WHERE [site_id] = @siteId " + _CHANGED_AND_SUFIX + " ORDER BY [product_id] ASC " + SkipTake(skip, take), new { siteId, skip, take, from, to }, "tRA_SetItem");
        }

        public Task<IEnumerable<ItemIdCodeData>> GetItemIdCodeDataAsync(int siteId, int? skip, int? take)
        {
            return QueryAsync<ItemIdCodeData>(" SELECT [product_id] AS [id],[code] FROM [dbo].[tRA_SetItem] WHERE [site_id] = @siteId ORDER BY [product_id] ASC " + SkipTake(skip, take), new { siteId, skip, take }, "tRA_SetItem ids and codes");
        }

        public Task<IEnumerable<ItemIdCodeData>> GetItemIdCodeDataByItemCodesAsync(int siteId, IEnumerable<string> codes)
        {
            return QueryAsync<ItemIdCodeData>(" SELECT [product_id] AS [id],[code] FROM [dbo].[tRA_SetItem] WHERE [site_id] = @siteId AND [code] IN @codes ", new { siteId, codes }, "tRA_SetItem ids and codes by codes");
        }

        public Task<IEnumerable<tRA_SetProdSt>> GetItemPartsByItemIdsAsync(IEnumerable<int> ids)
        {
            return QueryAsync<tRA_SetProdSt>(" SELECT [id],[site_id],[product_id],[product_child_id],[quantity],[measure_id],[version_uts],[system_version_uts] FROM [dbo].[tRA_SetProdSt] WHERE [product_id] IN @ids ", new { ids }, "tRA_SetProdSt by item ids");
        }

        public Task<int> InsertItems(int siteId, List<tRA_SetItem> items)
        {
            return InsertAsync(@"
                INSERT INTO [dbo].[tRA_SetItem] ([product_uid],[site_id],[code],[name],[measure_id],[tax_group_id],[product_category_id],[setItemType_id],[picture_id],[price],[price_fee],
                    [price_with_tax],[price_commission],[anPrice],[min_stock],[default_quantity],[upc_code],[is_active],[is_scale],[is_whole],[is_composite],[is_for_sale],
                    [is_track_warehouse],[version_uts],[system_version_uts])
                VALUES (@product_uid,@site_id,@code,@name,@measure_id,@tax_group_id,@product_category_id,@setItemType_id,@picture_id,@price,@price_fee,
                    @price_with_tax,@price_commission,@anPrice,@min_stock,@default_quantity,@upc_code,@is_active,@is_scale,@is_whole,@is_composite,@is_for_sale,
                    @is_track_warehouse,@version_uts,@system_version_uts); ", "tRA_SetItem", items);
        }

        // An item without its code is one set inactive (RcItemManager.DeleteItemsAsync): only its state and versions change.
        public Task<int> UpdateItems(List<tRA_SetItem> items)
        {
            return ExecuteAsync(async conn =>
                await conn.ExecuteAsync(@"
                    UPDATE [dbo].[tRA_SetItem] SET [site_id] = @site_id,[code] = @code,[name] = @name,[measure_id] = @measure_id,[tax_group_id] = @tax_group_id,
                        [product_category_id] = @product_category_id,[setItemType_id] = @setItemType_id,[price] = @price,[price_fee] = @price_fee,[price_with_tax] = @price_with_tax,
                        [price_commission] = @price_commission,[anPrice] = @anPrice,[min_stock] = @min_stock,[default_quantity] = @default_quantity,[upc_code] = @upc_code,
                        [is_active] = @is_active,[is_scale] = @is_scale,[is_whole] = @is_whole,[is_composite] = @is_composite,[is_for_sale] = @is_for_sale,[is_track_warehouse] = @is_track_warehouse,
                        [version_uts] = @version_uts,[system_version_uts] = @system_version_uts
                    WHERE [product_id] = @product_id; ", items.Where(i => i.code != null))
                + await conn.ExecuteAsync(@"
                    UPDATE [dbo].[tRA_SetItem] SET [is_active] = @is_active,[version_uts] = @version_uts,[system_version_uts] = @system_version_uts
                    WHERE [product_id] = @product_id; ", items.Where(i => i.code == null)), "updating items");
        }

        public Task<int> ProcessItemPartsAsync(int siteId, List<tRA_SetProdSt> itemPartsToInsert, List<tRA_SetProdSt> itemPartsToUpdate, List<tRA_SetProdSt> itemPartsToDelete)
        {
            return ExecuteAsync(async conn =>
                await conn.ExecuteAsync(@"
                    INSERT INTO [dbo].[tRA_SetProdSt] ([site_id],[product_id],[product_child_id],[quantity],[measure_id],[version_uts],[system_version_uts])
                    VALUES (@siteId,@product_id,@product_child_id,@quantity,@measure_id,@version_uts,@system_version_uts); ",
                    itemPartsToInsert.Select(p => new { siteId, p.product_id, p.product_child_id, p.quantity, p.measure_id, p.version_uts, p.system_version_uts }))
                + await conn.ExecuteAsync(@" UPDATE [dbo].[tRA_SetProdSt] SET [quantity] = @quantity,[measure_id] = @measure_id,[version_uts] = @version_uts,[system_version_uts] = @system_version_uts WHERE [id] = @id; ", itemPartsToUpdate)
                + await conn.ExecuteAsync(" DELETE FROM [dbo].[tRA_SetProdSt] WHERE [id] = @id; ", itemPartsToDelete), "processing item parts");
        }
        #endregion

        private static string SkipTake(int? skip, int? take)
        {
            return skip.HasValue ? QueryHelper.GenerateSkipTakeClauseSimple(take.HasValue) : string.Empty;
        }

        // Each row with its mapping to the Pantheon row it came from (PantheonId).
        private async Task<int> InsertAsync(string insertQuery, string tableName, IEnumerable<object> rows)
        {
            var list = rows.ToList();
            var inserted = await ExecuteAsync(conn => conn.ExecuteAsync(insertQuery + string.Format(_INSERT_DATA_MAPPING_QUERY, tableName), list), "inserting into " + tableName);
            return inserted < 0 ? inserted : list.Count;
        }

        private Task<IEnumerable<T>> QueryAsync<T>(string query, object parameters, string what)
        {
            return ExecuteAsync(conn => conn.QueryAsync<T>(query, parameters), "loading " + what, null);
        }

        private Task<int> ExecuteAsync(Func<SqlConnection, Task<int>> action, string what)
        {
            return ExecuteAsync(action, what, -1);
        }

        // As the sibling repositories: an error is logged in the RC master database and the caller gets null or -1.
        private async Task<T> ExecuteAsync<T>(Func<SqlConnection, Task<T>> action, string what, T onError)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    return await action(conn);
                }
            }
            catch (Exception ex)
            {
                await new RcMasterRepository().InsertSyncErrorLog(null, ex.Message, "Error " + what + ".", DateTime.Now);
                return onError;
            }
        }
    }
}
