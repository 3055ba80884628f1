/*
 * Reads stock rows from a Pantheon database whose connection string arrives encrypted, filtered by
 * an optional time range and page, and maps them to destination contracts.
 */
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
    public class StockManager
    {
        public async Task<IEnumerable<tRA_Stock_DestinationContract>> GetStockAsync(string encryptedConnectionString, DateTime? from, DateTime? to, int? skip, int? take)
        {
            var connectionString = Encryption.PantheonEncryptor.GenerateEncryptor().Decrypt(encryptedConnectionString);
            var stockRepository = new PantheonStockRepository(connectionString);

            // A null result from the repository is passed on as null instead of an empty list.
            var dbStocks = await stockRepository.GetStockAsync(from, to, skip, take);
            if (dbStocks == null)
            {
                return null;
            }
            var stock = dbStocks.Transform();

            return stock;
        }
    }
}
