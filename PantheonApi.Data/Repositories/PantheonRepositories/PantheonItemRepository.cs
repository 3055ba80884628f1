using Dapper;
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.Queries;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    // Taxes, item types, item categories, measurement units, items (with their UPC code) and item parts of Pantheon.
    // Every table is read as alias t; codes are compared and returned trimmed.
    public class PantheonItemRepository
    {
        private readonly string _connectionString;

        private const string _SELECT_TAXES_QUERY = @"
            SELECT LTRIM(RTRIM(t.[acVATCode])) AS [acVATCode], t.[acName], t.[anVAT], t.[adTimeChg], t.[anQId]
            FROM [dbo].[tHE_SetTax] t ";

        private const string _SELECT_ITEM_TYPES_QUERY = @"
            SELECT LTRIM(RTRIM(t.[acSetOfItem])) AS [acSetOfItem], t.[acType], t.[acName], t.[adTimeChg], t.[anQId]
            FROM [dbo].[tHE_SetItemType] t ";

        private const string _SELECT_ITEM_CATEGORIES_QUERY = @"
            SELECT LTRIM(RTRIM(t.[acClassif])) AS [acClassif], t.[acName], t.[adTimeChg], t.[anQId]
            FROM [dbo].[tHE_SetItemCateg] t ";

        private const string _SELECT_MEASUREMENT_UNITS_QUERY = @"
            SELECT LTRIM(RTRIM(t.[acUM])) AS [acUM], t.[acName], t.[adTimeChg], t.[anQId]
            FROM [dbo].[tHE_SetUm] t ";

        private const string _SELECT_ITEMS_QUERY = @"
            SELECT LTRIM(RTRIM(t.[acIdent])) AS [acIdent], t.[acName], t.[acUm], t.[acVATCode], t.[anVAT], t.[acClassif], t.[acSetOfItem],
                t.[anRTPrice], t.[anSalePrice], t.[anMinStock], t.[acActive], t.[adTimeChg], t.[anQId], e.[acCode] AS [tHE_SetItemExtItemSubj_acCode]
            FROM [dbo].[tHE_SetItem] t
            LEFT JOIN [dbo].[tHE_SetItemExtItemSubj] e ON e.[acIdent] = t.[acIdent] AND e.[acDefault] = 'T' ";

        private const string _INSERT_TAX_QUERY = @"
            INSERT INTO [dbo].[tHE_SetTax]([acVATCode], [acName], [anVAT], [adTimeChg]) VALUES (@acVATCode, @acName, @anVAT, @adTimeChg)";

        private const string _UPDATE_TAX_QUERY = @"
            UPDATE [dbo].[tHE_SetTax] SET [acName] = @acName, [anVAT] = @anVAT, [adTimeChg] = @adTimeChg WHERE [acVATCode] = @acVATCode";

        private const string _INSERT_ITEM_TYPE_QUERY = @"
            INSERT INTO [dbo].[tHE_SetItemType]([acSetOfItem], [acType], [acName], [adTimeChg]) VALUES (@acSetOfItem, @acType, @acName, @adTimeChg)";

        private const string _UPDATE_ITEM_TYPE_QUERY = @"
            UPDATE [dbo].[tHE_SetItemType] SET [acType] = @acType, [acName] = @acName, [adTimeChg] = @adTimeChg WHERE [anQId] = @anQId";

        private const string _INSERT_ITEM_CATEGORY_QUERY = @"
            INSERT INTO [dbo].[tHE_SetItemCateg]([acClassif], [acName], [adTimeChg]) VALUES (@acClassif, @acName, @adTimeChg)";

        private const string _UPDATE_ITEM_CATEGORY_QUERY = @"
            UPDATE [dbo].[tHE_SetItemCateg] SET [acName] = @acName, [adTimeChg] = @adTimeChg WHERE [anQId] = @anQId";

        private const string _INSERT_MEASUREMENT_UNIT_QUERY = @"
            INSERT INTO [dbo].[tHE_SetUm]([acUM], [acName], [adTimeChg]) VALUES (@acUM, @acName, @adTimeChg)";

        private const string _UPDATE_MEASUREMENT_UNIT_QUERY = @"
            UPDATE [dbo].[tHE_SetUm] SET [acName] = @acName, [adTimeChg] = @adTimeChg WHERE [acUM] = @acUM";

        private const string _INSERT_ITEM_QUERY = @"
            INSERT INTO [dbo].[tHE_SetItem]([acIdent], [acName], [acUm], [acVATCode], [anVAT], [acClassif], [acSetOfItem], [anRTPrice], [anSalePrice], [anMinStock], [acActive], [adTimeChg])
            VALUES (@acIdent, @acName, @acUm, @acVATCode, @anVAT, @acClassif, @acSetOfItem, @anRTPrice, @anSalePrice, @anMinStock, @acActive, @adTimeChg)";

        private const string _UPDATE_ITEM_QUERY = @"
            UPDATE [dbo].[tHE_SetItem]
            SET [acName] = @acName, [acUm] = @acUm, [acVATCode] = @acVATCode, [anVAT] = @anVAT, [acClassif] = @acClassif, [acSetOfItem] = @acSetOfItem,
                [anRTPrice] = @anRTPrice, [anSalePrice] = @anSalePrice, [anMinStock] = @anMinStock, [acActive] = @acActive, [adTimeChg] = @adTimeChg
            WHERE [anQId] = @anQId";

        // The item's UPC code is its default external code.
        private const string _SAVE_ITEM_UPC_CODE_QUERY = @"
            UPDATE [dbo].[tHE_SetItemExtItemSubj] SET [acCode] = @tHE_SetItemExtItemSubj_acCode, [adTimeChg] = @adTimeChg, [anUserChg] = 0
            WHERE [acIdent] = @acIdent AND [acDefault] = 'T';
            INSERT INTO [dbo].[tHE_SetItemExtItemSubj]([acIdent], [acCode], [acDefault], [adTimeIns], [anUserIns], [adTimeChg], [anUserChg])
            SELECT @acIdent, @tHE_SetItemExtItemSubj_acCode, 'T', @adTimeChg, 0, @adTimeChg, 0
            WHERE @tHE_SetItemExtItemSubj_acCode IS NOT NULL
                AND NOT EXISTS (SELECT 1 FROM [dbo].[tHE_SetItemExtItemSubj] WHERE [acIdent] = @acIdent AND [acDefault] = 'T')";

        public PantheonItemRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        private async Task<IEnumerable<T>> _queryAsync<T>(CommandDefinition command)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    connection.Open();

                    return await connection.QueryAsync<T>(command);
                }
            }
            catch (SqlException e)
            {
                return null;
            }
        }

        // Rows changed between from and to (when both are given), paged by adTimeChg when skip is given.
        private Task<IEnumerable<T>> _getChangedAsync<T>(string selectQuery, DateTime? from, DateTime? to, int? skip, int? take) =>
            _queryAsync<T>(new CommandDefinition(
                selectQuery + (from.HasValue && to.HasValue ? " WHERE t.[adTimeChg] BETWEEN @from AND @to " : "") +
                QueryHelper.GenerateSkipTakeClause(skip.HasValue, skip.HasValue && take.HasValue, "t.[adTimeChg]"),
                new { from, to, skip, take }));

        private Task<IEnumerable<T>> _getByCodesAsync<T>(string selectQuery, string codeColumn, IEnumerable<string> codes) =>
            _queryAsync<T>(new CommandDefinition(selectQuery + $" WHERE LTRIM(RTRIM(t.[{codeColumn}])) IN @codes ", new { codes }));

        private Task<IEnumerable<T>> _getByIdsAsync<T>(string selectQuery, IEnumerable<int> ids) =>
            _queryAsync<T>(new CommandDefinition(selectQuery + " WHERE t.[anQId] IN @ids ", new { ids }));

        private Task<IEnumerable<RowIdCodeData>> _getIdCodeMapByCodesAsync(string tableName, string codeColumn, IEnumerable<string> codes) =>
            _getByCodesAsync<RowIdCodeData>($"SELECT LTRIM(RTRIM(t.[{codeColumn}])) AS [Code], t.[anQId] AS [Id] FROM [dbo].[{tableName}] t ", codeColumn, codes);

        // Each code -> whether a row has it.
        private async Task<Dictionary<string, bool>> _getExistsMapByCodesAsync(string tableName, string codeColumn, List<string> codes)
        {
            var existing = await _getIdCodeMapByCodesAsync(tableName, codeColumn, codes);

            if (existing == null)
                return null;

            return codes.ToDictionary(code => code, code => existing.Any(row => row.Code == code));
        }

        // Inserts one by one (returning the new ids with their codes), updates in one go, then runs afterQuery for every row.
        private async Task<IEnumerable<RowIdCodeData>> _processAsync<T>(List<T> rowsToInsert, List<T> rowsToUpdate, string insertQuery, string updateQuery,
                                                                       Func<T, string> code, string afterQuery = null)
        {
            try
            {
                var rowIdCodes = new List<RowIdCodeData>();

                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        foreach (var row in rowsToInsert)
                        {
                            int resultInsertId = await connection.ExecuteScalarAsync<int>(insertQuery + "; SELECT SCOPE_IDENTITY();", row, transaction);
                            rowIdCodes.Add(new RowIdCodeData { Id = resultInsertId, Code = code(row) });
                        }

                        if (rowsToUpdate.Any())
                        {
                            await connection.ExecuteAsync(updateQuery, rowsToUpdate, transaction);
                        }

                        if (afterQuery != null)
                        {
                            await connection.ExecuteAsync(afterQuery, rowsToInsert.Concat(rowsToUpdate), transaction);
                        }

                        transaction.Commit();

                        return rowIdCodes;
                    }
                }
            }
            catch (SqlException e)
            {
                return null;
            }
        }

        #region Taxes

        public Task<IEnumerable<tHE_SetTax_Db>> GetTaxesAsync(DateTime? from, DateTime? to, int? skip, int? take, bool includeDeleted) =>
            _getChangedAsync<tHE_SetTax_Db>(_SELECT_TAXES_QUERY, from, to, skip, take);

        public Task<IEnumerable<tHE_SetTax_Db>> GetTaxesByIdsAsync(IEnumerable<int> ids) => _getByIdsAsync<tHE_SetTax_Db>(_SELECT_TAXES_QUERY, ids);

        public Task<IEnumerable<tHE_SetTax_Db>> GetTaxesByCodesAsync(IEnumerable<string> codes) =>
            _getByCodesAsync<tHE_SetTax_Db>(_SELECT_TAXES_QUERY, "acVATCode", codes);

        public Task<IEnumerable<RowIdCodeData>> GetTaxesIdCodeDataByCodesAsync(IEnumerable<string> codes) =>
            _getIdCodeMapByCodesAsync("tHE_SetTax", "acVATCode", codes);

        public Task<Dictionary<string, bool>> GetTaxMapByCodesAsync(List<string> codes) => _getExistsMapByCodesAsync("tHE_SetTax", "acVATCode", codes);

        // Taxes are updated by their code; returns the number of inserted taxes, or TRANSFER_FAILED.
        public async Task<int> ProcessTaxesAsync(List<tHE_SetTax_Db> taxesToInsert, List<tHE_SetTax_Db> taxesToUpdate)
        {
            var inserted = await _processAsync(taxesToInsert, taxesToUpdate, _INSERT_TAX_QUERY, _UPDATE_TAX_QUERY, tax => tax.acVATCode);

            return inserted?.Count() ?? ResponseCodes.TRANSFER_FAILED;
        }

        #endregion

        #region Item types

        public Task<IEnumerable<tHE_SetItemType_Db>> GetItemTypesAsync(DateTime? from, DateTime? to, int? skip, int? take, bool includeDeleted) =>
            _queryAsync<tHE_SetItemType_Db>(QueryHelper.GenerateSearchItemTypesCommandDefinition(from, to, skip, take));

        public Task<IEnumerable<tHE_SetItemType_Db>> GetItemTypesByIdsAsync(IEnumerable<int> ids) => _getByIdsAsync<tHE_SetItemType_Db>(_SELECT_ITEM_TYPES_QUERY, ids);

        public Task<IEnumerable<tHE_SetItemType_Db>> GetItemTypesByCodesAsync(IEnumerable<string> codes) =>
            _getByCodesAsync<tHE_SetItemType_Db>(_SELECT_ITEM_TYPES_QUERY, "acSetOfItem", codes);

        public Task<IEnumerable<RowIdCodeData>> GetItemTypesIdCodeMapByCodesAsync(IEnumerable<string> codes) =>
            _getIdCodeMapByCodesAsync("tHE_SetItemType", "acSetOfItem", codes);

        public Task<IEnumerable<RowIdCodeData>> ProcessItemTypesAsync(List<tHE_SetItemType_Db> typesToInsert, List<tHE_SetItemType_Db> typesToUpdate) =>
            _processAsync(typesToInsert, typesToUpdate, _INSERT_ITEM_TYPE_QUERY, _UPDATE_ITEM_TYPE_QUERY, type => type.acSetOfItem);

        #endregion

        #region Item categories

        public Task<IEnumerable<tHE_SetItemCateg_Db>> GetItemCategoriesAsync(DateTime? from, DateTime? to, int? skip, int? take, bool includeDeleted) =>
            _getChangedAsync<tHE_SetItemCateg_Db>(_SELECT_ITEM_CATEGORIES_QUERY, from, to, skip, take);

        public Task<IEnumerable<tHE_SetItemCateg_Db>> GetItemCategoriesByIdsAsync(IEnumerable<int> ids) =>
            _getByIdsAsync<tHE_SetItemCateg_Db>(_SELECT_ITEM_CATEGORIES_QUERY, ids);

        public Task<IEnumerable<tHE_SetItemCateg_Db>> GetItemCategoriesByCodesAsync(IEnumerable<string> codes) =>
            _getByCodesAsync<tHE_SetItemCateg_Db>(_SELECT_ITEM_CATEGORIES_QUERY, "acClassif", codes);

        public Task<IEnumerable<RowIdCodeData>> GetItemCategoriesIdCodeMapByCodesAsync(IEnumerable<string> codes) =>
            _getIdCodeMapByCodesAsync("tHE_SetItemCateg", "acClassif", codes);

        public Task<IEnumerable<RowIdCodeData>> ProcessItemCategoriesAsync(List<tHE_SetItemCateg_Db> categoriesToInsert, List<tHE_SetItemCateg_Db> categoriesToUpdate) =>
            _processAsync(categoriesToInsert, categoriesToUpdate, _INSERT_ITEM_CATEGORY_QUERY, _UPDATE_ITEM_CATEGORY_QUERY, category => category.acClassif);

        #endregion

        #region Measurement units

        public Task<IEnumerable<tHE_SetUm_Db>> GetMeasurementUnitsAsync(DateTime? from, DateTime? to, int? skip, int? take, bool includeDeleted) =>
            _getChangedAsync<tHE_SetUm_Db>(_SELECT_MEASUREMENT_UNITS_QUERY, from, to, skip, take);

        public Task<IEnumerable<tHE_SetUm_Db>> GetMeasurementUnitsByIdsAsync(IEnumerable<int> ids) => _getByIdsAsync<tHE_SetUm_Db>(_SELECT_MEASUREMENT_UNITS_QUERY, ids);

        public Task<IEnumerable<tHE_SetUm_Db>> GetMeasurementUnitsByCodesAsync(IEnumerable<string> codes) =>
            _getByCodesAsync<tHE_SetUm_Db>(_SELECT_MEASUREMENT_UNITS_QUERY, "acUM", codes);

        public Task<IEnumerable<RowIdCodeData>> GetMeasurementUnitsIdCodeMapByCodesAsync(IEnumerable<string> codes) =>
            _getIdCodeMapByCodesAsync("tHE_SetUm", "acUM", codes);

        public Task<Dictionary<string, bool>> GetMeasuresMapByCodesAsync(List<string> codes) => _getExistsMapByCodesAsync("tHE_SetUm", "acUM", codes);

        // Measurement units are updated by their code (a code sent as new that exists is updated).
        public Task<IEnumerable<RowIdCodeData>> ProcessMeasurementUnitsAsync(List<tHE_SetUm_Db> measuresToInsert, List<tHE_SetUm_Db> measuresToUpdate) =>
            _processAsync(measuresToInsert, measuresToUpdate, _INSERT_MEASUREMENT_UNIT_QUERY, _UPDATE_MEASUREMENT_UNIT_QUERY, measure => measure.acUM);

        #endregion

        #region Items

        public Task<IEnumerable<tHE_SetItem_Db>> GetItemsAsync(DateTime? from, DateTime? to, int? skip, int? take) =>
            _getChangedAsync<tHE_SetItem_Db>(_SELECT_ITEMS_QUERY, from, to, skip, take);

        public Task<IEnumerable<tHE_SetItem_Db>> GetItemsByIdsAsync(IEnumerable<int> ids) => _getByIdsAsync<tHE_SetItem_Db>(_SELECT_ITEMS_QUERY, ids);

        public Task<IEnumerable<tHE_SetItem_Db>> GetItemsByCodesAsync(IEnumerable<string> codes) => _getByCodesAsync<tHE_SetItem_Db>(_SELECT_ITEMS_QUERY, "acIdent", codes);

        public Task<IEnumerable<RowIdCodeData>> GetIdCodeMapByCodesAsync(IEnumerable<string> codes) => _getIdCodeMapByCodesAsync("tHE_SetItem", "acIdent", codes);

        public Task<Dictionary<string, bool>> GetItemsMapByIdents(List<string> idents) => _getExistsMapByCodesAsync("tHE_SetItem", "acIdent", idents);

        public Task<IEnumerable<tHE_SetProdSt_Db>> GetItemPartsByItemCodesAsync(List<string> itemCodes) =>
            _queryAsync<tHE_SetProdSt_Db>(QueryHelper.GenerateSearchItemPartsCommandDefinition(itemCodes));

        public Task<IEnumerable<RowIdCodeData>> ProcessItemsAsync(List<tHE_SetItem_Db> itemsToInsert, List<tHE_SetItem_Db> itemsToUpdate) =>
            _processAsync(itemsToInsert, itemsToUpdate, _INSERT_ITEM_QUERY, _UPDATE_ITEM_QUERY, item => item.acIdent, _SAVE_ITEM_UPC_CODE_QUERY);

        #endregion
    }
}
