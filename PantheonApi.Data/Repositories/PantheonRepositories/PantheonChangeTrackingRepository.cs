using Dapper;
using PantheonApi.Common;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    // Reads Pantheon's primary-key journals: each tPA_PrimaryKey*Changes/Deletes table (named as its row model without "_Db")
    // holds the key changes and deletes of the tables named in [TableName], stamped [Created].
    public class PantheonChangeTrackingRepository : IPantheonChangeTrackingRepository
    {
        private readonly string _connectionString;

        public PantheonChangeTrackingRepository(AppConfig config)
        {
            _connectionString = config.ConnectionString;
        }

        private async Task<IEnumerable<T>> _getJournalRowsAsync<T>(string tableName, DateTime from, DateTime to)
        {
            var query = $@"
                SELECT *
                FROM [dbo].[{typeof(T).Name.Replace("_Db", "")}]
                WHERE [TableName] = @tableName AND [Created] BETWEEN @from AND @to
                ORDER BY [Id] ASC";

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                return await connection.QueryAsync<T>(query, new { tableName, from, to });
            }
        }

        // Old key (the first one journalled between from and to) -> current key, for the given rows whose key changed.
        public async Task<IEnumerable<KeyValuePair<string, string>>> GetTablePrimaryKeyChanges(Dictionary<int, string> currentKeysById, string tableName, DateTime from, DateTime to)
        {
            var changes = await GetPrimaryKeyStringChangesAsync(tableName, from, to);
            return changes.Where(change => currentKeysById.ContainsKey(change.anQId)).GroupBy(change => change.anQId)
                .Select(group => new KeyValuePair<string, string>(group.First().OldKey.Trim(), currentKeysById[group.Key].Trim())).ToList();
        }

        public Task<IEnumerable<tPA_PrimaryKeyStringChanges_Db>> GetPrimaryKeyStringChangesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringChanges_Db>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringDeletes_Db>> GetPrimaryKeyStringDeletesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringDeletes_Db>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyIntChanges_Db>> GetPrimaryKeyIntChangesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyIntChanges_Db>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyIntDeletes_Db>> GetPrimaryKeyIntDeletesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyIntDeletes_Db>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringIntChanges>> GetPrimaryKeyStringIntChangesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringIntChanges>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringIntDeletes>> GetPrimaryKeyStringIntDeletesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringIntDeletes>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringIntDateTimeChanges>> GetPrimaryKeyStringIntDateTimeChangesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringIntDateTimeChanges>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringIntDateTimeDeletes>> GetPrimaryKeyStringIntDateTimeDeletesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringIntDateTimeDeletes>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringIntIntChanges>> GetPrimaryKeyStringIntIntChangesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringIntIntChanges>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringIntIntDeletes>> GetPrimaryKeyStringIntIntDeletesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringIntIntDeletes>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringStringChanges>> GetPrimaryKeyStringStringChangesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringStringChanges>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringStringDeletes>> GetPrimaryKeyStringStringDeletesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringStringDeletes>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringStringDateTimeChanges>> GetPrimaryKeyStringStringDateTimeChangesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringStringDateTimeChanges>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringStringDateTimeDeletes>> GetPrimaryKeyStringStringDateTimeDeletesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringStringDateTimeDeletes>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringStringIntChanges>> GetPrimaryKeyStringStringIntChangesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringStringIntChanges>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringStringIntDeletes>> GetPrimaryKeyStringStringIntDeletesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringStringIntDeletes>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringStringStringChanges>> GetPrimaryKeyStringStringStringChangesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringStringStringChanges>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringStringStringDeletes>> GetPrimaryKeyStringStringStringDeletesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringStringStringDeletes>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringStringStringDateTimeChanges>> GetPrimaryKeyStringStringStringDateTimeChangesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringStringStringDateTimeChanges>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringStringStringDateTimeDeletes>> GetPrimaryKeyStringStringStringDateTimeDeletesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringStringStringDateTimeDeletes>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringStringStringIntDateTimeChanges>> GetPrimaryKeyStringStringStringIntDateTimeChangesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringStringStringIntDateTimeChanges>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringStringStringIntDateTimeDeletes>> GetPrimaryKeyStringStringStringIntDateTimeDeletesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringStringStringIntDateTimeDeletes>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringStringStringStringChanges>> GetPrimaryKeyStringStringStringStringChangesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringStringStringStringChanges>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringStringStringStringDeletes>> GetPrimaryKeyStringStringStringStringDeletesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringStringStringStringDeletes>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringStringStringIntIntChanges>> GetPrimaryKeyStringStringStringIntIntChangesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringStringStringIntIntChanges>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyStringStringStringIntIntDeletes>> GetPrimaryKeyStringStringStringIntIntDeletesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyStringStringStringIntIntDeletes>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyInt5xChanges>> GetPrimaryKeyInt5xChangesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyInt5xChanges>(tableName, from, to);

        public Task<IEnumerable<tPA_PrimaryKeyInt5xDeletes>> GetPrimaryKeyInt5xDeletesAsync(string tableName, DateTime from, DateTime to) =>
            _getJournalRowsAsync<tPA_PrimaryKeyInt5xDeletes>(tableName, from, to);
    }
}
