using Dapper;
using PantheonApi.Common;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.Queries;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    // Invoices (tHE_Move) with their items, payments and fiscalisation; a cancelled invoice is linked in tHE_LinkMoveMove to the invoice that cancels it.
    public class PantheonInvoiceRepository
    {
        private readonly string _connectionString;

        private const string _SELECT_DEFAULT_SYSTEM_PARAMETERS_QUERY = @"SELECT TOP 1 [acPrimCurrency] FROM [dbo].[tPA_SysParam]";

        private const string _SELECT_INVOICE_KEYS_QUERY = @"SELECT [acKey] FROM [dbo].[tHE_Move] WHERE [acKey] IN @keys";

        private const string _SELECT_INVOICES_WITH_FISCALIZATION_QUERY = @"
            SELECT m.[acKey], CASE WHEN EXISTS (SELECT 1 FROM [dbo].[tHE_LinkMoveMove] l WHERE l.[acKey] = m.[acKey]) THEN 1 ELSE 0 END AS [IsCancelled], f.*
            FROM [dbo].[tHE_Move] m
            LEFT JOIN [dbo].[tHE_MoveFiscalisation] f ON f.[acKey] = m.[acKey]
            WHERE m.[acKey] IN @keys";

        private const string _SELECT_SUBJECT_WAYS_OF_SALE_QUERY = @"
            SELECT LTRIM(RTRIM([acSubject])) AS [acSubject], [acWayOfSale] FROM [dbo].[tHE_SetSubj] WHERE LTRIM(RTRIM([acSubject])) IN @codes";

        private const string _UPDATE_FISCALISATION_QUERY = @"
            UPDATE [dbo].[tHE_MoveFiscalisation] SET [acJIR] = @acJIR, [adFiscalDate] = @adFiscalDate, [adTimeChg] = @adTimeChg WHERE [acKey] = @acKey";

        private static readonly string _INSERT_MOVE_QUERY = QueryHelper.GenerateInsertQuery<tHE_Move_Db>("tHE_Move", nameof(tHE_Move_Db.IsCancelled));
        private static readonly string _INSERT_MOVE_ITEM_QUERY = QueryHelper.GenerateInsertQuery<tHE_MoveItem_Db>("tHE_MoveItem");
        private static readonly string _INSERT_MOVE_CASH_QUERY = QueryHelper.GenerateInsertQuery<tHE_MoveCash_Db>("tHE_MoveCash");
        private static readonly string _INSERT_FISCALISATION_QUERY = QueryHelper.GenerateInsertQuery<tHE_MoveFiscalisation_Db>("tHE_MoveFiscalisation");
        private static readonly string _INSERT_LINK_MOVE_MOVE_QUERY = QueryHelper.GenerateInsertQuery<tHE_LinkMoveMove_Db>("tHE_LinkMoveMove");

        public PantheonInvoiceRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        private async Task<IEnumerable<T>> _queryAsync<T>(string query, object parameters)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    connection.Open();

                    return await connection.QueryAsync<T>(query, parameters);
                }
            }
            catch (SqlException e)
            {
                return null;
            }
        }

        public async Task<tPA_SysParam> GetDefaultSystemParameters() =>
            (await _queryAsync<tPA_SysParam>(_SELECT_DEFAULT_SYSTEM_PARAMETERS_QUERY, null))?.FirstOrDefault();

        // The keys of those invoices that are in Pantheon.
        public Task<IEnumerable<string>> CheckIfInvoicesExist(string[] keys) => _queryAsync<string>(_SELECT_INVOICE_KEYS_QUERY, new { keys });

        // Invoices without a subject give null codes.
        public Task<IEnumerable<tHE_SetSubj_CodeMap_Db>> GetSubjectCodeToWayOfSaleMapAsync(IEnumerable<string> codes) =>
            _queryAsync<tHE_SetSubj_CodeMap_Db>(_SELECT_SUBJECT_WAYS_OF_SALE_QUERY, new { codes = codes.Where(code => code != null) });

        public async Task<IEnumerable<tHE_Move_Db>> GetInvoicesWithFiscalizationByKeysAsync(IEnumerable<string> keys)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    connection.Open();

                    return await connection.QueryAsync<tHE_Move_Db, tHE_MoveFiscalisation_Db, tHE_Move_Db>(_SELECT_INVOICES_WITH_FISCALIZATION_QUERY,
                        (invoice, fiscalisation) => { invoice.Fiscalisation = fiscalisation; return invoice; }, new { keys }, splitOn: "anQId");
                }
            }
            catch (SqlException e)
            {
                return null;
            }
        }

        // All in one transaction; returns the number of rows written, or TRANSFER_FAILED.
        public async Task<int> ProcessInvoices(IEnumerable<tHE_Move_Db> invoicesToInsert, IEnumerable<tHE_MoveFiscalisation_Db> invoicesToFiscalize, IEnumerable<tHE_LinkMoveMove_Db> invoicesToCancel)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        var affectedRows = await connection.ExecuteAsync(_INSERT_MOVE_QUERY, invoicesToInsert, transaction)
                            + await connection.ExecuteAsync(_INSERT_MOVE_ITEM_QUERY, invoicesToInsert.SelectMany(i => i.Items), transaction)
                            + await connection.ExecuteAsync(_INSERT_MOVE_CASH_QUERY, invoicesToInsert.SelectMany(i => i.Payments), transaction)
                            + await connection.ExecuteAsync(_INSERT_FISCALISATION_QUERY, invoicesToInsert.Select(i => i.Fiscalisation), transaction)
                            + await connection.ExecuteAsync(_UPDATE_FISCALISATION_QUERY, invoicesToFiscalize, transaction)
                            + await connection.ExecuteAsync(_INSERT_LINK_MOVE_MOVE_QUERY, invoicesToCancel, transaction);

                        transaction.Commit();
                        return affectedRows;
                    }
                }
            }
            catch (SqlException e)
            {
                return ResponseCodes.TRANSFER_FAILED;
            }
        }
    }
}
