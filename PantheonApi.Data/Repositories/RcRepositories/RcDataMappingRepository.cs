using Dapper;
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Data.DbModels.RC;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.RcRepositories
{
    // Which RC row (local_id) is which Pantheon row (pantheon_id), per RC table; and the Pantheon tax codes of the RC taxes and tax groups.
    public class RcDataMappingRepository
    {
        private readonly string _connectionString;
        private readonly int _localSiteId;

        private const string _DATA_MAPPING_SELECT_PREFIX = @"
            SELECT [id],[table_name],[local_id],[pantheon_id]
            FROM [dbo].[tRA_SyncDataMapping]
            WHERE [table_name] = @tableName ";

        private const string _INSERT_DATA_MAPPING_QUERY = @"
            INSERT INTO [dbo].[tRA_SyncDataMapping] ([table_name],[local_id],[pantheon_id])
            VALUES (@table_name, @local_id, @pantheon_id); ";

        public RcDataMappingRepository(string connectionString, int localSiteId, int masterSiteId)
        {
            _connectionString = connectionString;
            _localSiteId = localSiteId;
        }

        public async Task<IEnumerable<tRA_SyncDataMapping>> GetDataMappingForTable(string tableName, int[] localIds = null, int[] pantheonIds = null)
        {
            var query = _DATA_MAPPING_SELECT_PREFIX + (localIds == null ? "" : " AND [local_id] IN @localIds ") + (pantheonIds == null ? "" : " AND [pantheon_id] IN @pantheonIds ");

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                return await conn.QueryAsync<tRA_SyncDataMapping>(query, new { tableName, localIds, pantheonIds });
            }
        }

        public async Task<int> InsertDataMapping(IEnumerable<tRA_SyncDataMapping> mappings)
        {
            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                return await conn.ExecuteAsync(_INSERT_DATA_MAPPING_QUERY, mappings);
            }
        }

        // The site's rows of the concept's table, changed in (from, to], that have no mapping yet.
        public async Task<IEnumerable<RowIdCodeData>> GetUnmappedConceptRowIdCodes(SynchronizationConcepts.Concepts concept, DateTime? from, DateTime? to)
        {
            var c = SynchronizationConcepts.SyncConcepts.Values.First(syncConcept => syncConcept.Concept == concept);
            var query = $@"
                SELECT [{c.IdColumnName}] AS [Id], [{c.CodeColumnName}] AS [Code]
                FROM [dbo].[{c.TableName}]
                WHERE [site_id] = @siteId AND [{c.TimeColumnName}] > @from AND [{c.TimeColumnName}] <= @to
                AND [{c.IdColumnName}] NOT IN (SELECT [local_id] FROM [dbo].[tRA_SyncDataMapping] WHERE [table_name] = @tableName) ";

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                return await conn.QueryAsync<RowIdCodeData>(query, new { siteId = _localSiteId, from, to, tableName = c.TableName });
            }
        }

        // groupsOnly: the mappings of tax groups; taxesOnly: those of taxes. A null filter list does not filter.
        public async Task<IEnumerable<tRA_SyncTaxesMapping>> GetTaxesMapping(IEnumerable<string> pantheonCodes, IEnumerable<int> taxIds, IEnumerable<int> taxGroupIds, bool groupsOnly, bool taxesOnly)
        {
            var query = " SELECT [id],[tax_id],[tax_group_id],[pantheon_code] FROM [dbo].[tRA_SyncTaxesMapping] WHERE 1 = 1 "
                + (pantheonCodes == null ? "" : " AND [pantheon_code] IN @pantheonCodes ")
                + (taxIds == null ? "" : " AND [tax_id] IN @taxIds ")
                + (taxGroupIds == null ? "" : " AND [tax_group_id] IN @taxGroupIds ")
                + (groupsOnly ? " AND [tax_group_id] IS NOT NULL " : "")
                + (taxesOnly ? " AND [tax_id] IS NOT NULL " : "");

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                return await conn.QueryAsync<tRA_SyncTaxesMapping>(query, new { pantheonCodes, taxIds, taxGroupIds });
            }
        }
    }
}
