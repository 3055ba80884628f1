/*
 * Reads rows of tPA_SetDocType through Dapper, filtered by a caller-supplied list of acDocType
 * keys. Each method opens its own connection, binds the key list to an IN clause and returns null
 * instead of throwing when a SqlException occurs.
 */
using Dapper;
using PantheonApi.Data.DbModels.Pantheon;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    public class PantheonDocTypeRepository
    {
        private readonly string _connectionString;

        /// <summary>
        /// Matches acDocType without trimming, so keys must carry the same padding as the stored
        /// values.
        /// </summary>
        private readonly string _SELECT_DOC_TYPES_BASE_QUERY = $@"
            SELECT acDocType 
            FROM tPA_SetDocType
            WHERE acDocType IN @docTypes; ";

        /// <summary>
        /// Trims both sides, so a stored " AB " matches "AB" and comes back as "AB".
        /// </summary>
        private readonly string _DOC_TYPES_SELECT_BY_DOC_TYPES = $@"
            SELECT LTRIM(RTRIM([acDocType])) AS acDocType, [acIssuer], [acReceiver], [acDept], [acType], [acPayOrdCurr]
            FROM [dbo].[tPA_SetDocType] 
            WHERE LTRIM(RTRIM([acDocType])) IN @docTypes ";

        public PantheonDocTypeRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<IEnumerable<tPA_SetDocType_Base_Db>> GetDocTypesByKeysBase(IEnumerable<string> docTypes)
        {
            // Callers must handle null, which means a SqlException occurred, as distinct from an
            // empty result.
            try
            {
                using (var sqlConnection = new SqlConnection(_connectionString))
                {
                    var sqlQuery = _SELECT_DOC_TYPES_BASE_QUERY;
                    // Dapper expands the enumerable into one parameter per key inside the IN list.
                    var sqlParam = new { docTypes = docTypes };

                    sqlConnection.Open();
                    // Awaiting inside the using block keeps the connection open until the query
                    // finishes.
                    return await sqlConnection.QueryAsync<tPA_SetDocType_Base_Db>(sqlQuery, sqlParam);
                }
            }
            catch (SqlException) { return null; }
        }

        public async Task<IEnumerable<tPA_SetDocType_Db>> GetDocTypesByKeys(IEnumerable<string> docTypes)
        {
            try
            {
                using (var sqlConnection = new SqlConnection(_connectionString))
                {
                    var sqlQuery = _DOC_TYPES_SELECT_BY_DOC_TYPES;
                    var sqlParam = new { docTypes = docTypes };

                    sqlConnection.Open();
                    return await sqlConnection.QueryAsync<tPA_SetDocType_Db>(sqlQuery, sqlParam);
                }
            }
            catch (SqlException) { return null; }
        }
    }
}
