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
    // Cash-register closings (tHE_CashReg) with their payment items and their invoices linked in tHE_LinkMoveCashReg.
    public class PantheonCashRegisterRepository
    {
        private readonly string _connectionString;

        private const string _SELECT_CASH_REGISTERS_BY_KEYS_QUERY = @"SELECT * FROM [dbo].[tHE_CashReg] WHERE [acKey] IN @keys";

        private static readonly string _INSERT_CASH_REGISTER_QUERY = QueryHelper.GenerateInsertQuery<tHE_CashReg_Db>("tHE_CashReg");
        private static readonly string _INSERT_CASH_REGISTER_ITEM_QUERY = QueryHelper.GenerateInsertQuery<tHE_CashRegItem_Db>("tHE_CashRegItem");
        private static readonly string _INSERT_LINK_MOVE_CASH_REGISTER_QUERY = QueryHelper.GenerateInsertQuery<tHE_LinkMoveCashReg_Db>("tHE_LinkMoveCashReg");

        public PantheonCashRegisterRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<IEnumerable<tHE_CashReg_Db>> GetCashRegistersByKeys(List<string> keys)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    connection.Open();

                    return await connection.QueryAsync<tHE_CashReg_Db>(_SELECT_CASH_REGISTERS_BY_KEYS_QUERY, new { keys });
                }
            }
            catch (SqlException e)
            {
                return null;
            }
        }

        // All in one transaction; returns the number of rows written, or TRANSFER_FAILED.
        public async Task<int> InsertCashRegisters(List<tHE_CashReg_Db> cashRegisters)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        var affectedRows = await connection.ExecuteAsync(_INSERT_CASH_REGISTER_QUERY, cashRegisters, transaction)
                            + await connection.ExecuteAsync(_INSERT_CASH_REGISTER_ITEM_QUERY, cashRegisters.SelectMany(c => c.Items), transaction)
                            + await connection.ExecuteAsync(_INSERT_LINK_MOVE_CASH_REGISTER_QUERY, cashRegisters.SelectMany(c => c.Invoices), transaction);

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
