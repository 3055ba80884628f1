/*
 * Extends the IDataManager reads with the data layer's write and change-tracking operations:
 * loading rows by key or AnQId, inserting, updating and deleting rows, and reading primary key
 * change and delete records over a time window. The change and delete readers are parallel
 * methods, one per primary key shape, and each returns its own record type, so the caller must
 * pick the method that matches the table's key definition. Every insert, update and post method
 * takes a device id, while DeleteAsync does not.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;

namespace PantheonApi.Managers.Pantheon.Interfaces
{
    public interface IDataManagerExt : IDataManager
    {
        /// <summary>
        /// Takes the AnQId values and the columns to return, and returns a DataTable.
        /// </summary>
        Task<DataTable> GetByAnQIdsAsync(string tableName, IEnumerable<int> anQIds, IEnumerable<string> selectColumnNames);

        /// <summary>
        /// Takes a list of key values rather than a DataTable, and unlike the insert and update
        /// methods it has no device id or trigger flag.
        /// </summary>
        Task<int> DeleteAsync(string tableName, IEnumerable<PrimaryKeyData> primaryKeyValues);

        /// <summary>
        /// Uses the same key-list input as DeleteAsync, plus the column names to select.
        /// </summary>
        Task<DataTable> GetByPrimaryKeyAsync(string tableName, IEnumerable<PrimaryKeyData> primaryKeyValues, IEnumerable<string> columnNames);

        /// <summary>
        /// Each key shape below has both a Changes and a Deletes reader with identical parameters,
        /// a table name and a from/to window, differing only in the record type returned; this
        /// window is a DateTime, while GetPrimaryKeyValues and IDataManager.GetDataAsync take
        /// DateTimeOffset.
        /// </summary>
        Task<IEnumerable<PrimaryKeyIntChanges>> GetPrimaryKeyIntChangesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyIntDeletes>> GetPrimaryKeyIntDeletesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringChanges>> GetPrimaryKeyStringChangesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringDeletes>> GetPrimaryKeyStringDeletesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringIntChanges>> GetPrimaryKeyStringIntChangesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringIntDateTimeChanges>> GetPrimaryKeyStringIntDateTimeChangesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringIntDateTimeDeletes>> GetPrimaryKeyStringIntDateTimeDeletesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringIntDeletes>> GetPrimaryKeyStringIntDeletesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringIntIntChanges>> GetPrimaryKeyStringIntIntChangesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringIntIntDeletes>> GetPrimaryKeyStringIntIntDeletesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringStringChanges>> GetPrimaryKeyStringStringChangesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringStringDateTimeChanges>> GetPrimaryKeyStringStringDateTimeChangesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringStringDateTimeDeletes>> GetPrimaryKeyStringStringDateTimeDeletesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringStringDeletes>> GetPrimaryKeyStringStringDeletesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringStringIntChanges>> GetPrimaryKeyStringStringIntChangesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringStringIntDeletes>> GetPrimaryKeyStringStringIntDeletesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringStringStringChanges>> GetPrimaryKeyStringStringStringChangesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringStringStringDateTimeChanges>> GetPrimaryKeyStringStringStringDateTimeChangesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringStringStringDateTimeDeletes>> GetPrimaryKeyStringStringStringDateTimeDeletesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringStringStringDeletes>> GetPrimaryKeyStringStringStringDeletesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringStringStringIntDateTimeChanges>> GetPrimaryKeyStringStringStringIntDateTimeChangesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringStringStringIntDateTimeDeletes>> GetPrimaryKeyStringStringStringIntDateTimeDeletesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringStringStringIntIntChanges>> GetPrimaryKeyStringStringStringIntIntChangesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringStringStringIntIntDeletes>> GetPrimaryKeyStringStringStringIntIntDeletesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringStringStringStringChanges>> GetPrimaryKeyStringStringStringStringChangesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyStringStringStringStringDeletes>> GetPrimaryKeyStringStringStringStringDeletesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyInt5xChanges>> GetPrimaryKeyInt5xChangesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyInt5xDeletes>> GetPrimaryKeyInt5xDeletesAsync(string tableName, DateTime from, DateTime to);

        /// <summary>
        /// Unlike the typed readers, it takes the key definition and column names as arguments and
        /// returns a DataSet; it also takes a docType string.
        /// </summary>
        Task<DataSet> GetPrimaryKeyValues(string tableName, string identityColumnName, string dateCompareColumnName, PrimaryKeyDefinitionData primaryKeyDefinition,
            DateTimeOffset from, DateTimeOffset to, string docType);

        /// <summary>
        /// InsertAsyncAdHoc has the identical parameter list, and disableTriggerChecks is supplied
        /// on each call.
        /// </summary>
        Task<int> InsertAsync(int deviceId, string tableName, DataTable data, bool disableTriggerChecks);

        Task<int> InsertAsyncAdHoc(int deviceId, string tableName, DataTable data, bool disableTriggerChecks);

        /// <summary>
        /// Posts one or more documents to Pantheon
        /// </summary>
        /// <param name="TableNames">List of comma delimited table names that are under a header row.</param>
        /// <param name="dataSet">Colection of tables with rows. The first table should contain the header and all other tables are details.</param>
        /// <returns>Returns no of inserted rows.</returns>
        Task<int> PostDocumentKeyAsync(int deviceId, string TableNames, DataSet dataSet);

        /// <summary>
        /// UpdateAsync and UpdateByAnqidAsync have identical parameter lists, so a caller tells
        /// them apart only by name.
        /// </summary>
        Task<int> UpdateAsync(int deviceId, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable data, bool disableTriggerChecks);

        Task<int> UpdateByAnqidAsync(int deviceId, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable data, bool disableTriggerChecks);

        /// <summary>
        /// The primary key update methods take a DateTime from value in place of the trigger flag,
        /// and also come as a pair with identical parameters.
        /// </summary>
        Task<int> UpdatePrimaryKeysAsync(int deviceId, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable data, DateTime from);

        Task<int> UpdatePrimaryKeysByAnqidAsync(int deviceId, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable data, DateTime from);
    }
}
