/*
 * Repository contract with synchronous reads of tables, column names, device ids, document types
 * and referenced tables. It also has get-by-id, insert and delete methods for the two filter row
 * kinds defined alongside tPA_SyncTableFilters.
 */
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using System.Collections.Generic;
namespace PantheonApi.Data.Repositories.PantheonRepositories
{
  public  interface IPantheonPartialSyncRepository
    {
        IEnumerable<TableSyncConfiguration> GetAllTables();
        IEnumerable<string> GetColumnNamesList(string tableName);
        IEnumerable<tPA_SyncServer> GetDeviceIdsList();
        IEnumerable<string> GetDocumentTypesList();
        IEnumerable<tPA_SyncFilterColumnValue> GetColumnValues(string tableName);
        IEnumerable<tPA_SyncFilterReferencedTable> GetReferencedTable(string tableName);
        IEnumerable<string> GetReferencedTablesList();
        tPA_SyncFilterColumnValue GetSyncFilterColumnValueById(int id);
        /// <summary>
        /// Inserts return void, so a caller gets no new id back through this contract.
        /// </summary>
        void InsertSyncFilterColumnValue(tPA_SyncFilterColumnValue tableData);
        /// <summary>
        /// Deletes take only an int id; this contract does not say what happens when no row
        /// matches.
        /// </summary>
        void DeleteSyncFilterColumnValue(int id);
        void InsertSyncFilterReferencedTable(tPA_SyncFilterReferencedTable tableData);
        tPA_SyncFilterReferencedTable GetSyncFilterReferencedTableById(int id);
        void DeleteSyncFilterReferencedTable(int id);
    }
}
