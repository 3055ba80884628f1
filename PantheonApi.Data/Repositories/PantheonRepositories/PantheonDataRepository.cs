using Dapper;
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonSync.Common.Enumerations;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    // Rows of any Pantheon table, named by the caller, read into and written from DataTables; every write runs in one transaction.
    public class PantheonDataRepository : IPantheonDataRepository
    {
        private readonly string _connectionString;

        public PantheonDataRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        public Task<DataTable> GetDataAsync(string tableName, IEnumerable<string> columnNames, string orderByColumnName, string dateCompareColumnName, DateTimeOffset from, DateTimeOffset to, int skip, int take) =>
            GetDataAsync_WithSelectQuery(tableName, columnNames, orderByColumnName, dateCompareColumnName, from, to, skip, take, null);

        // Rows changed after from up to to, a page of them in order; a select query names its own FROM (with the table's alias) and an extra WHERE.
        public Task<DataTable> GetDataAsync_WithSelectQuery(string tableName, IEnumerable<string> columnNames, string orderByColumnName, string dateCompareColumnName, DateTimeOffset from, DateTimeOffset to, int skip, int take, SelectQueryData selectQueryData)
        {
            var alias = selectQueryData?.TableAlias == null ? "" : selectQueryData.TableAlias + ".";
            var parameters = new DynamicParameters(selectQueryData?.Parameters);
            parameters.AddDynamicParams(new { from, to, skip, take });
            return _getTableAsync($@"SELECT {_columns(columnNames, alias)} FROM {selectQueryData?.FromClause ?? $"[dbo].[{tableName}]"}
                WHERE {alias}[{dateCompareColumnName}] > @from AND {alias}[{dateCompareColumnName}] <= @to {(selectQueryData?.WhereClause == null ? "" : "AND " + selectQueryData.WhereClause)}
                ORDER BY {alias}[{orderByColumnName}] OFFSET @skip ROWS FETCH NEXT @take ROWS ONLY", parameters);
        }

        public async Task<DataTable> GetTableAsync(string tableName, IEnumerable<string> columnNamesToSkip)
        {
            var table = await _getTableAsync($"SELECT * FROM [dbo].[{tableName}]", null);
            foreach (var columnName in columnNamesToSkip ?? Enumerable.Empty<string>())
                table.Columns.Remove(columnName);
            return table;
        }

        // The ad-hoc transfers (table and WHERE) set up for a document type.
        public Task<DataTable> GetAdHocData(string acDocType) =>
            _getTableAsync("SELECT * FROM [dbo].[tPA_SyncAdHoc] WHERE [acDocType] = @acDocType", new { acDocType });

        public Task<DataTable> GetByPrimaryKeyAsync(string tableName, IEnumerable<PrimaryKeyData> primaryKeyValues, IEnumerable<string> columnNames = null)
        {
            var parameters = new DynamicParameters();
            return _getTableAsync($"SELECT {_columns(columnNames, "")} FROM [dbo].[{tableName}] WHERE {_keysCondition(primaryKeyValues, parameters)}", parameters);
        }

        public Task<DataTable> GetByAnQIds(string tableName, IEnumerable<int> anQIds, IEnumerable<string> columnNames = null) =>
            _getTableAsync($"SELECT {_columns(columnNames, "")} FROM [dbo].[{tableName}] WHERE [anQId] IN @anQIds", new { anQIds });

        // The identity (cUniqueFieldName) and key columns of the rows made between from and to, of one document type when it is given.
        public async Task<DataSet> GetKeyValues(bool isLocal, string tableName, string cUniqueFieldName, string timeColumnName, PrimaryKeyDefinitionData primaryKeyDefinition, DateTimeOffset from, DateTimeOffset to, string docType = null)
        {
            var columns = new[] { cUniqueFieldName }.Concat(primaryKeyDefinition.Definition.Keys).Distinct();
            var table = await _getTableAsync($@"SELECT {_columns(columns, "")} FROM [dbo].[{tableName}] WHERE [{timeColumnName}] > @from AND [{timeColumnName}] <= @to
                {(string.IsNullOrEmpty(docType) ? "" : "AND [acDocType] = @docType")}", new { from, to, docType });
            return new DataSet { Tables = { table } };
        }

        // The identity column is the database's to number.
        public Task<int> InsertAsync(int deviceId, string tableName, DataTable data, bool disableTriggerChecks) =>
            _executeAsync(_inserts(tableName, data, data.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c != "anQId")));

        public Task<int> InsertAsync(string tableName, DataTable data, bool disableTriggerChecks) => InsertAsync(0, tableName, data, disableTriggerChecks);

        // Ad-hoc rows keep every column they come with.
        public Task<int> InsertAsyncAdHoc(int deviceId, string tableName, DataTable data, bool disableTriggerChecks) =>
            _executeAsync(_inserts(tableName, data, data.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));

        // The tables of the data set are the document's header and its details, named in order by tableNames.
        public Task<int> PostDocumentKeyAsync(int deviceId, string tableNames, DataSet dataSet) =>
            _executeAsync(tableNames.Split(',').Zip(dataSet.Tables.Cast<DataTable>(), (tableName, data) =>
                _inserts(tableName.Trim(), data, data.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c != "anQId"))).SelectMany(rows => rows));

        public Task<int> UpdateAsync(int deviceId, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable data, bool disableTriggerChecks)
        {
            var keys = primaryKeyDefinition.Definition.Keys;
            var columns = data.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c != "anQId" && !keys.Contains(c));
            return _executeAsync(_updates(tableName, data, _assignments(columns, ", ", ""), _assignments(keys, " AND ", "")));
        }

        public Task<int> UpdateByAnqidAsync(int deviceId, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable data, bool disableTriggerChecks) =>
            _executeAsync(_updates(tableName, data, _assignments(data.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c != "anQId"), ", ", ""), "[anQId] = @anQId"));

        // Each row holds a key's old values (column) and new ones (column_new).
        public Task<int> UpdatePrimaryKeysAsync(int deviceId, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable data, DateTime from) =>
            _executeAsync(_updates(tableName, data, _assignments(primaryKeyDefinition.Definition.Keys, ", ", "_new"), _assignments(primaryKeyDefinition.Definition.Keys, " AND ", "")));

        public Task<int> UpdatePrimaryKeysByAnqidAsync(int deviceId, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable data, DateTime from) =>
            _executeAsync(_updates(tableName, data, _assignments(primaryKeyDefinition.Definition.Keys, ", ", "_new"), "[anQId] = @anQId"));

        public async Task<int> DeleteAsync(string tableName, IEnumerable<PrimaryKeyData> primaryKeyValues)
        {
            var parameters = new DynamicParameters();
            using (var connection = new SqlConnection(_connectionString))
            {
                return await connection.ExecuteAsync($"DELETE FROM [dbo].[{tableName}] WHERE {_keysCondition(primaryKeyValues, parameters)}", parameters);
            }
        }

        // The rows deleted on the other side, named by that side's anQIds and found here through the identity map.
        public async Task<int> DeleteQIdsAsync(string tableName, SyncDirection syncDirection, string cQIds)
        {
            var (here, there) = syncDirection == SyncDirection.LocalToCentral ? ("anCentralAnQId", "anLocalAnQId") : ("anLocalAnQId", "anCentralAnQId");
            using (var connection = new SqlConnection(_connectionString))
            {
                return await connection.ExecuteAsync($@"DELETE FROM [dbo].[{tableName}] WHERE [anQId] IN (SELECT [{here}] FROM [dbo].[tPA_SyncIdentityMap]
                    WHERE [acTableName] = @tableName AND [{there}] IN @anQIds)", new { tableName, anQIds = cQIds.Split(',').Select(int.Parse) });
            }
        }

        private static string _columns(IEnumerable<string> columnNames, string alias) =>
            columnNames?.Any() == true ? string.Join(", ", columnNames.Select(c => $"{alias}[{c}]")) : alias + "*";

        private static string _assignments(IEnumerable<string> columnNames, string separator, string valueSuffix) =>
            string.Join(separator, columnNames.Select(c => $"[{c}] = @{c}{valueSuffix}"));

        // (k1 = @k0_0 AND k2 = @k0_1) OR (...), one group per key; no key matches no row.
        private static string _keysCondition(IEnumerable<PrimaryKeyData> primaryKeyValues, DynamicParameters parameters)
        {
            var groups = primaryKeyValues.Select((key, i) => "(" + string.Join(" AND ", key.Values.Select((value, j) =>
            {
                parameters.Add($"k{i}_{j}", value.Value);
                return $"[{value.Key}] = @k{i}_{j}";
            })) + ")").ToList();
            return groups.Any() ? string.Join(" OR ", groups) : "1 = 0";
        }

        private static IEnumerable<(string, DataRow)> _inserts(string tableName, DataTable data, IEnumerable<string> columnNames)
        {
            var query = $"INSERT INTO [dbo].[{tableName}] ({_columns(columnNames, "")}) VALUES ({string.Join(", ", columnNames.Select(c => "@" + c))})";
            return data.Rows.Cast<DataRow>().Select(row => (query, row));
        }

        private static IEnumerable<(string, DataRow)> _updates(string tableName, DataTable data, string assignments, string condition) =>
            data.Rows.Cast<DataRow>().Select(row => ($"UPDATE [dbo].[{tableName}] SET {assignments} WHERE {condition}", row));

        private async Task<DataTable> _getTableAsync(string query, object parameters)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                var table = new DataTable();
                table.Load(await connection.ExecuteReaderAsync(query, parameters));
                return table;
            }
        }

        // Each row's columns are the parameters of its statement.
        private async Task<int> _executeAsync(IEnumerable<(string Query, DataRow Row)> statements)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    var affected = 0;
                    foreach (var statement in statements)
                    {
                        var parameters = new DynamicParameters();
                        foreach (DataColumn column in statement.Row.Table.Columns)
                            parameters.Add(column.ColumnName, statement.Row[column] is DBNull ? null : statement.Row[column]);
                        affected += await connection.ExecuteAsync(statement.Query, parameters, transaction);
                    }
                    transaction.Commit();
                    return affected;
                }
            }
        }
    }
}
