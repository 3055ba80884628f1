/*
 * Data access for partial-sync configuration kept in a central database. It lists sync tables,
 * reads, inserts and deletes per-table filter rows in tPA_SyncFilterColumnValue and
 * tPA_SyncFilterReferencedTable, and supplies lookup lists (column names, document types, sync
 * servers, table names) used when building those filters. Each public method fetches its SQL text
 * from a private helper, reads the connection string from application configuration, opens a fresh
 * SqlConnection and runs one parameterised Dapper call. The connection is disposed before
 * returning. No state is shared between calls. Results are sorted in memory and copied into a
 * list, because none of the SELECT statements has an ORDER BY.
 */
using Dapper;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    public class PantheonPartialSyncRepository : IPantheonPartialSyncRepository
    {
        #region Public Methods

        /// <summary>
        /// The query aliases anId and acTableName to TableId and TableName so Dapper can fill
        /// TableSyncConfiguration. Rows are sorted by TableId here, not in SQL.
        /// </summary>
        public IEnumerable<TableSyncConfiguration> GetAllTables()
        {
            string getAllTablesNamesQuery = GetAllTablesQuery();

            using (var connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                IEnumerable<TableSyncConfiguration> tablesNames = connection.Query<TableSyncConfiguration>(getAllTablesNamesQuery);

                return tablesNames.OrderBy(q => q.TableId).ToList();
            }
        }

        public IEnumerable<tPA_SyncFilterColumnValue> GetColumnValues(string tableName)
        {
            string getTableColumnValuesQuery = GetTableColumnValues();

            using (var connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                IEnumerable<tPA_SyncFilterColumnValue> columnValues = connection.Query<tPA_SyncFilterColumnValue>(getTableColumnValuesQuery, new { tableName });
                return columnValues.OrderBy(q => q.anQId).ToList();
            }
        }

        /// <summary>
        /// anQId is not in the insert column list, so the database must produce it. acType is
        /// lower-cased before storing, so it must not be null, or ToLower throws before any query
        /// runs. A null or empty acDocType or acCriteria is stored as an empty string rather than
        /// NULL.
        /// </summary>
        public void InsertSyncFilterColumnValue(tPA_SyncFilterColumnValue tableData)
        {
            string insertQuery = InsertSyncFilterColumnValueQuery();

            using (var connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                // The statement yields no rows, and the returned sequence is ignored.
                connection.Query<tPA_SyncFilterColumnValue>(insertQuery, new
                {
                    sourceTableName = tableData.acSourceTableName,
                    sourceColumnName = tableData.acSourceColumnName,
                    value = tableData.acValue,
                    type = tableData.acType.ToLower(),
                    docType = string.IsNullOrEmpty(tableData.acDocType) ? string.Empty : tableData.acDocType,
                    deviceId = tableData.anDeviceId,
                    criteria = string.IsNullOrEmpty(tableData.acCriteria) ? string.Empty : tableData.acCriteria,
                    active = tableData.abActive
                });
            }
        }

        /// <summary>
        /// Returns null when no row has that anQId.
        /// </summary>
        public tPA_SyncFilterColumnValue GetSyncFilterColumnValueById(int id)
        {
            string selectByIdQuery = GetSyncFilterColumnValueByIdQuery();

            using (var connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                var selectedData = connection.Query<tPA_SyncFilterColumnValue>(selectByIdQuery, new { anQId = id });
                return selectedData.FirstOrDefault();
            }
        }

        /// <summary>
        /// An id that matches no row deletes nothing and raises no error.
        /// </summary>
        public void DeleteSyncFilterColumnValue(int id)
        {
            string deleteQuery = DeleteSyncFilterColumnValueQuery();

            using (var connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                connection.Query<tPA_SyncFilterColumnValue>(deleteQuery, new { anQId = id });
            }
        }

        /// <summary>
        /// Same pattern as GetColumnValues, applied to referenced-table filters: rows for the named
        /// source table, sorted by anQId.
        /// </summary>
        public IEnumerable<tPA_SyncFilterReferencedTable> GetReferencedTable(string tableName)
        {
            string getTableReferencedTablesQuery = GetTableReferencedTables();

            using (var connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                IEnumerable<tPA_SyncFilterReferencedTable> referencedTables = connection.Query<tPA_SyncFilterReferencedTable>(getTableReferencedTablesQuery, new { tableName });
                return referencedTables.OrderBy(q => q.anQId).ToList();
            }
        }

        /// <summary>
        /// Only acCondition is turned from null or empty into an empty string. The other values,
        /// including acReferencedDocTypeColumnName, are passed as they are, and Dapper sends a null
        /// as a database NULL.
        /// </summary>
        public void InsertSyncFilterReferencedTable(tPA_SyncFilterReferencedTable tableData)
        {
            string insertQuery = InsertSyncFilterReferencedTableQuery();

            using (var connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                connection.Query<tPA_SyncFilterColumnValue>(insertQuery, new
                {
                    sourceTableName = tableData.acSourceTableName,
                    sourceColumnName = tableData.acSourceColumnName,
                    referencedTableName = tableData.acReferencedTableName,
                    referencedColumnName = tableData.acReferencedColumnName,
                    referencedDocTypeColumnName = tableData.acReferencedDocTypeColumnName,
                    condition = string.IsNullOrEmpty(tableData.acCondition) ? string.Empty : tableData.acCondition,
                    active = tableData.abActive
                });
            }
        }

        /// <summary>
        /// Returns null when no referenced-table filter has that anQId.
        /// </summary>
        public tPA_SyncFilterReferencedTable GetSyncFilterReferencedTableById(int id)
        {
            string selectByIdQuery = GetSyncFilterReferencedTableByIdQuery();

            using (var connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                var selectedData = connection.Query<tPA_SyncFilterReferencedTable>(selectByIdQuery, new { anQId = id });
                return selectedData.FirstOrDefault();
            }
        }

        /// <summary>
        /// Deletes from tPA_SyncFilterReferencedTable by anQId. A missing id simply affects no
        /// rows.
        /// </summary>
        public void DeleteSyncFilterReferencedTable(int id)
        {
            string deleteQuery = DeleteSyncFilterReferencedTableQuery();

            using (var connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                connection.Query<tPA_SyncFilterColumnValue>(deleteQuery, new { anQId = id });
            }
        }

        /// <summary>
        /// Gives the table's column names sorted with the default string comparer, minus the key
        /// and audit columns excluded in the SQL.
        /// </summary>
        public IEnumerable<string> GetColumnNamesList(string tableName)
        {
            string getColumnNamesListQuery = GetColumnNamesListQuery();

            using (var connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                IEnumerable<string> columnNames = connection.Query<string>(getColumnNamesListQuery, new { tableName });

                return columnNames.OrderBy(q => q).ToList();
            }
        }

        /// <summary>
        /// Lists the non-blank document types from tPA_SetDocType, sorted alphabetically.
        /// </summary>
        public IEnumerable<string> GetDocumentTypesList()
        {
            string getDocumentTypesListQuery = GetDocumentTypesListQuery();

            using (var connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                IEnumerable<string> documentTypes = connection.Query<string>(getDocumentTypesListQuery);

                return documentTypes.OrderBy(q => q).ToList();
            }
        }

        /// <summary>
        /// Returns whole tPA_SyncServer rows (database name, document type, anQId), ordered by
        /// acDatabaseName.
        /// </summary>
        public IEnumerable<tPA_SyncServer> GetDeviceIdsList()
        {
            string getDeviceIdsListQuery = GetDeviceIdsListQuery();

            using (var connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                return connection.Query<tPA_SyncServer>(getDeviceIdsListQuery).OrderBy(q => q.acDatabaseName).ToList();
            }
        }

        /// <summary>
        /// Reads the same tPA_SyncTable as GetAllTables but returns only the names, sorted
        /// alphabetically.
        /// </summary>
        public IEnumerable<string> GetReferencedTablesList()
        {
            string getReferencedTablesListQuery = GetReferencedTablesListQuery();

            using (var connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                IEnumerable<string> referencedTables = connection.Query<string>(getReferencedTablesListQuery);

                return referencedTables.OrderBy(q => q).ToList();
            }
        }

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Looked up from configuration on every call, so no value is cached. If the named entry is
        /// absent, the indexer yields null and reading ConnectionString throws a
        /// NullReferenceException.
        /// </summary>
        private string GetConnectionString()
        {
            return ConfigurationManager.ConnectionStrings[" telbevia - CentralDBConnection"].ConnectionString;
        }

        private string GetAllTablesQuery()
        {
            string query =
            @"SELECT anId TableId, acTableName TableName 
FROM tPA_SyncTable";

            return query;
        }

        private string GetTableColumnValues()
        {
            string query =
            @"SELECT anQId, acSourceTableName, acSourceColumnName, acValue, acType, acDocType, anDeviceId, acCriteria, abActive 
FROM tPA_SyncFilterColumnValue
WHERE acSourceTableName = @tableName";

            return query;
        }

        private string GetSyncFilterColumnValueByIdQuery()
        {
            string query =
            @"SELECT anQId, acSourceTableName, acSourceColumnName, acValue, acType, acDocType, anDeviceId, acCriteria, abActive 
FROM tPA_SyncFilterColumnValue
WHERE anQId = @anQId";

            return query;
        }

        private string InsertSyncFilterColumnValueQuery()
        {
            string query =
            @"INSERT INTO tPA_SyncFilterColumnValue(acSourceTableName, acSourceColumnName, acValue, acType, acDocType, anDeviceId, acCriteria, abActive)
VALUES (@sourceTableName, @sourceColumnName, @value, @type, @docType, @deviceId, @criteria, @active)";

            return query;
        }

        private string DeleteSyncFilterColumnValueQuery()
        {
            string query =
            @"DELETE FROM tPA_SyncFilterColumnValue
WHERE anQId = @anQId";

            return query;
        }

        private string GetTableReferencedTables()
        {
            string query =
            @"SELECT anQId, acSourceTableName, acSourceColumnName, acReferencedTableName, acReferencedColumnName, acReferencedDocTypeColumnName, acCondition, abActive 
FROM tPA_SyncFilterReferencedTable
WHERE acSourceTableName = @tableName";

            return query;
        }

        private string GetSyncFilterReferencedTableByIdQuery()
        {
            string query =
            @"SELECT anQId, acSourceTableName, acSourceColumnName, acReferencedTableName, acReferencedColumnName, acReferencedDocTypeColumnName, acCondition, abActive 
FROM tPA_SyncFilterReferencedTable
WHERE anQId = @anQId";

            return query;
        }

        private string InsertSyncFilterReferencedTableQuery()
        {
            string query =
            @"INSERT INTO tPA_SyncFilterReferencedTable(acSourceTableName, acSourceColumnName, acReferencedTableName, acReferencedColumnName, acReferencedDocTypeColumnName, acCondition, abActive)
VALUES (@sourceTableName, @sourceColumnName, @referencedTableName, @referencedColumnName, @referencedDocTypeColumnName, @condition, @active)";

            return query;
        }

        private string DeleteSyncFilterReferencedTableQuery()
        {
            string query =
            @"DELETE FROM tPA_SyncFilterReferencedTable
WHERE anQId = @anQId";

            return query;
        }

        private string GetColumnNamesListQuery()
        {
            // The NOT IN list drops anQId and the user and time audit columns, so they never
            // appear in the returned names.
            string query =
            @"SELECT COLUMN_NAME 
FROM INFORMATION_SCHEMA.COLUMNS 
WHERE TABLE_NAME = @tableName 
    AND COLUMN_NAME NOT IN ('anQId', 'anUserIns', 'adTimeIns', 'anUserChg', 'adTimeChg')";

            return query;
        }

        private string GetDocumentTypesListQuery()
        {
            // ISNULL turns NULL into an empty string, so one comparison removes both NULL and
            // empty document types.
            string query =
            @"SELECT acDocType 
FROM tPA_SetDocType
WHERE ISNULL(acDocType, '') <> ''";

            return query;
        }

        private string GetDeviceIdsListQuery()
        {
            // anQId is selected together with the name and document type, so callers get both the
            // identifier and the label for each server.
            string query =
            @"SELECT acDatabaseName, acDocType, anQId 
FROM tPA_SyncServer";

            return query;
        }

        private string GetReferencedTablesListQuery()
        {
            string query =
            @"SELECT acTableName 
FROM tPA_SyncTable";

            return query;
        }

        #endregion
    }
}
