/*
 * Asynchronous data access contract over named tables: reads return a DataTable or a DataSet, and
 * writes return Task<int>. Reads select rows by a date window with skip and take paging, by
 * primary key values or by anQId lists. Writes insert, update, delete or rewrite primary keys from
 * DataTable rows.
 */
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonSync.Common.Enumerations;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace PantheonApi.Contracts
{
    public interface IPantheonDataRepository
    {
        /// <summary>
        /// Date bounds are DateTimeOffset; a DateTime taken from a request converts implicitly, a
        /// Utc value getting offset zero and any other the local offset.
        /// </summary>
        Task<DataTable> GetDataAsync(string tableName, IEnumerable<string> columnNames, string orderByColumnName, string dateCompareColumnName, DateTimeOffset from, DateTimeOffset to, int skip, int take);
        Task<DataTable> GetTableAsync(string tableName, IEnumerable<string> columnNamesToSkip);
        Task<DataTable> GetAdHocData(string acDocType);

        Task<DataTable> GetDataAsync_WithSelectQuery(string tableName, IEnumerable<string> columnNames, string orderByColumnName, string dateCompareColumnName, DateTimeOffset from, DateTimeOffset to, int skip, int take, SelectQueryData selectQueryData);

        /// <summary>
        /// columnNames defaults to null when omitted, and the same holds for GetByAnQIds.
        /// </summary>
        Task<DataTable> GetByPrimaryKeyAsync(string tableName, IEnumerable<PrimaryKeyData> primaryKeyValues, IEnumerable<string> columnNames = null);

        Task<DataTable> GetByAnQIds(string tableName, IEnumerable<int> anQIds, IEnumerable<string> columnNames = null);

        /// <summary>
        /// The two overloads differ only by the leading deviceId.
        /// </summary>
        Task<int> InsertAsync(int deviceId, string tableName, DataTable data, bool disableTriggerChecks);
        Task<int> InsertAsync(string tableName, DataTable data, bool disableTriggerChecks);
        Task<int> InsertAsyncAdHoc(int deviceId, string tableName, DataTable data, bool disableTriggerChecks);
        Task<int> PostDocumentKeyAsync(int deviceId, string tableNames, DataSet dataSet);

        Task<int> UpdateAsync(int deviceId, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable data, bool disableTriggerChecks);

        Task<int> UpdateByAnqidAsync(int deviceId, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable data, bool disableTriggerChecks);

        Task<int> DeleteAsync(string tableName, IEnumerable<PrimaryKeyData> primaryKeyValues);

        /// <summary>
        /// The ids arrive as one string, cQIds, not as a collection, together with a SyncDirection.
        /// </summary>
        Task<int> DeleteQIdsAsync(string tableName, SyncDirection syncDirection, string cQIds);

        Task<int> UpdatePrimaryKeysAsync(int deviceId, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable data, DateTime from);

        Task<int> UpdatePrimaryKeysByAnqidAsync(int deviceId, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable data, DateTime from);

        /// <summary>
        /// Unlike the other reads, this returns a DataSet; isLocal is required and docType defaults
        /// to null.
        /// </summary>
        Task<DataSet> GetKeyValues(bool isLocal, string tableName, string cUniqueFieldName, string timeColumnName, PrimaryKeyDefinitionData primaryKeyDefinition, DateTimeOffset from, DateTimeOffset to, string docType = null);
    }
}
