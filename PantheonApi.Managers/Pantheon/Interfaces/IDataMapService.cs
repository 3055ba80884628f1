/*
 * InitializeDataMap takes the same DateTimeOffset window as GetMappedData, plus the central tables
 * configuration; SkipTables reports, by table name, whether a table is skipped.
 */
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.DataContracts;
using System;
using System.Data;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon.Interfaces
{
    public interface IDataMapService
    {
        Task InitializeDataMap(DateTimeOffset from, DateTimeOffset to, TablesSyncConfiguration centralTablesSynchronizationConfiguration);
        bool SkipTables(string tableName);
        Task<DataTable> GetMappedData(string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DateTimeOffset from, DateTimeOffset to);
    }
}
