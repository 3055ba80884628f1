/*
 * Contract to write identity map rows from a DataTable under a given work table name, and to read
 * them back for a table and a list of anQIds.
 */
using PantheonApi.Data.DbModels.Pantheon;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
namespace PantheonApi.Data.Repositories.PantheonRepositories.Interfaces
{
    public interface IIdentityMapRepository
    {
        Task InsertIdentityMap(DataTable identityMapData, string workTableName);
        Task<IEnumerable<tPA_SyncIdentityMap>> GetIdentityMap(string tableName, List<int> anQIds, bool loadCentral);
    }
}
