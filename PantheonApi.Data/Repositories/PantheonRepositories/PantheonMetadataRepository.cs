/*
 * Reads SQL Server catalog metadata for one table, looked up by name. A first query against
 * INFORMATION_SCHEMA.TABLES finds the table row. A second query joins INFORMATION_SCHEMA.COLUMNS
 * to fetch that table's columns. Dapper maps both results onto DbTableMetadata and
 * DbColumnMetadata through the bracketed aliases. The async and blocking methods run the same two
 * queries in the same order, each on a new connection built from the connection string passed to
 * the constructor. When no table matches, they return null and skip the column query.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using PantheonApi.Data.DbModels;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    public class PantheonMetadataRepository
    {
        #region Queries

        /// <summary>
        /// Set once in the constructor and only read afterwards. Each call builds and disposes its
        /// own SqlConnection from it.
        /// </summary>
        private string _connectionString;

        private const string _SELECT_TABLE_BY_NAME =
            @"
            SELECT
                t.TABLE_CATALOG AS [Catalog],
                t.TABLE_SCHEMA AS [Schema],
                t.TABLE_NAME AS [TableName],
                t.TABLE_TYPE AS [Type]
            FROM
                INFORMATION_SCHEMA.TABLES t
            WHERE
                t.TABLE_NAME = @tableName;
            ";

        /// <summary>
        /// The join matches catalog, schema and name, so each column row belongs to a table row.
        /// CHARACTER_MAXIMUM_LENGTH and the precision and scale columns are NULL for data types
        /// they do not apply to.
        /// </summary>
        private const string _SELECT_COLUMNS_BY_TABLE_NAME =
            @"
            SELECT
                c.TABLE_CATALOG AS [Catalog],
                c.TABLE_SCHEMA AS [Schema],
                c.TABLE_NAME AS [TableName],
                c.COLUMN_NAME AS [ColumnName],
                c.ORDINAL_POSITION AS [OrdinalPosition],
                c.DATA_TYPE AS [Type],
                c.CHARACTER_MAXIMUM_LENGTH AS [CharMaxLength],
                c.NUMERIC_PRECISION AS [NumericPrecision],
                c.NUMERIC_SCALE AS [NumericScale],
                c.DATETIME_PRECISION AS [DateTimePrecision]
            FROM
                INFORMATION_SCHEMA.TABLES t
                JOIN INFORMATION_SCHEMA.COLUMNS c ON t.TABLE_CATALOG = c.TABLE_CATALOG AND t.TABLE_SCHEMA = c.TABLE_SCHEMA AND t.TABLE_NAME = c.TABLE_NAME
            WHERE
                t.TABLE_NAME = @tableName;           
            ";

        #endregion

        public PantheonMetadataRepository(string connectionString)
        {
            this._connectionString = connectionString;
        }

        /// <summary>
        /// Columns are attached only after a table row is found. The column query has no ORDER BY,
        /// so rows come back in server order, and OrdinalPosition is there for callers that need
        /// sorting.
        /// </summary>
        public async Task<DbTableMetadata> GetTableMetadata(string tableName)
        {
            string selectTableMetadataQuery = _SELECT_TABLE_BY_NAME;
            string selectColumnsMetadataQuery = _SELECT_COLUMNS_BY_TABLE_NAME;

            using (var connection = new SqlConnection(this._connectionString))
            {
                connection.Open();

                IEnumerable<DbTableMetadata> tablesMetadata = await connection.QueryAsync<DbTableMetadata>(selectTableMetadataQuery, new { tableName = tableName });
                // If several rows match, only the first one is kept. No match gives null.
                DbTableMetadata tableMetadata = tablesMetadata.FirstOrDefault();

                if (tableMetadata == null)
                    return tableMetadata;

                IEnumerable<DbColumnMetadata> tablesColumnsMetadata = await connection.QueryAsync<DbColumnMetadata>(selectColumnsMetadataQuery, new { tableName = tableName });
                tableMetadata.ColumnsMetadata = tablesColumnsMetadata;

                return tableMetadata;
            }
        }

        /// <summary>
        /// Blocking twin of GetTableMetadata with the same queries and null rule. Change both
        /// together.
        /// </summary>
        public DbTableMetadata GetTableMetadataSync(string tableName)
        {
            string selectTableMetadataQuery = _SELECT_TABLE_BY_NAME;
            string selectColumnsMetadataQuery = _SELECT_COLUMNS_BY_TABLE_NAME;

            using (var connection = new SqlConnection(this._connectionString))
            {
                connection.Open();

                IEnumerable<DbTableMetadata> tablesMetadata =
                    connection.Query<DbTableMetadata>(selectTableMetadataQuery, new { tableName = tableName });
                DbTableMetadata tableMetadata = tablesMetadata.FirstOrDefault();

                if (tableMetadata == null)
                    return tableMetadata;

                IEnumerable<DbColumnMetadata> tablesColumnsMetadata =
                    connection.Query<DbColumnMetadata>(selectColumnsMetadataQuery, new { tableName = tableName });
                tableMetadata.ColumnsMetadata = tablesColumnsMetadata;

                return tableMetadata;
            }
        }
    }
}
