using Dapper;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.Queries;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    public class PantheonSubjectRepository
    {
        private readonly string _connectionString;

        private const string _SELECT_SUBJECTS_QUERY = @"
            SELECT S.[acSubject], S.[acBuyer], S.[acSupplier], S.[acWarehouse], S.[acDept], S.[acName2], S.[acCode], S.[acAddress], S.[acActive],
                S.[adTimeChg], S.[anQId], S.[acVatCodePrefix], S.[acPost], S.[acTownName], S.[acCountry], C.[acISOCode]
            FROM [dbo].[tHE_SetSubj] S
            LEFT JOIN [dbo].[tHE_SetCountry] C ON C.[acCountry] = S.[acCountry]
            WHERE 1 = 1 ";

        private const string _INSERT_SUBJECT_QUERY = @"
            INSERT INTO [dbo].[tHE_SetSubj]([acSubject], [acName2], [acAddress], [acPost], [acTownName], [acCountry], [acCode], [acVatCodePrefix], [acBuyer], [acSupplier], [acWarehouse], [acDept], [acActive], [adTimeChg])
            VALUES (@acSubject, @acName2, @acAddress, @acPost, @acTownName, @acCountry, @acCode, @acVatCodePrefix, @acBuyer, @acSupplier, @acWarehouse, @acDept, @acActive, @adTimeChg); SELECT SCOPE_IDENTITY();";

        private const string _UPDATE_SUBJECT_QUERY = @"
            UPDATE [dbo].[tHE_SetSubj]
            SET [acSubject] = @acSubject, [acName2] = @acName2, [acAddress] = @acAddress, [acPost] = @acPost, [acTownName] = @acTownName, [acCountry] = @acCountry, [acCode] = @acCode,
                [acVatCodePrefix] = @acVatCodePrefix, [acBuyer] = @acBuyer, [acSupplier] = @acSupplier, [acWarehouse] = @acWarehouse, [acDept] = @acDept, [acActive] = @acActive, [adTimeChg] = @adTimeChg
            WHERE [anQId] = @anQId; ";

        public PantheonSubjectRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        private async Task<IEnumerable<tHE_SetSubj_Db>> _getSubjectsAsync(string query, object parameters)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    connection.Open();

                    return await connection.QueryAsync<tHE_SetSubj_Db>(_SELECT_SUBJECTS_QUERY + query, parameters);
                }
            }
            catch (SqlException e)
            {
                return null;
            }
        }

        public Task<IEnumerable<tHE_SetSubj_Db>> GetSubjectsAsync(DateTime? from, DateTime? to, int? skip, int? take, bool includeDeleted)
        {
            StringBuilder query = new StringBuilder();
            if (from.HasValue && to.HasValue)
            {
                query.Append(" AND S.[adTimeChg] BETWEEN @from AND @to ");
            }
            if (!includeDeleted)
            {
                query.Append(" AND S.[acActive] = 'T' ");
            }
            query.Append(QueryHelper.GenerateSkipTakeClause(skip.HasValue, take.HasValue, "S.[anQId]"));

            return _getSubjectsAsync(query.ToString(), new { from, to, skip, take });
        }

        public Task<IEnumerable<tHE_SetSubj_Db>> GetSubjectsByIdsAsync(IEnumerable<int> ids) =>
            _getSubjectsAsync(" AND S.[anQId] IN @ids ", new { ids });

        public Task<IEnumerable<tHE_SetSubj_Db>> GetSubjectsByCodesAsync(IEnumerable<string> codes) =>
            _getSubjectsAsync(" AND S.[acSubject] IN @codes ", new { codes });

        public async Task<IEnumerable<RowIdCodeData>> GetSubjectIdCodeMapByCodesAsync(IEnumerable<string> codes)
        {
            if (!codes.Any())
                return new List<RowIdCodeData>();

            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    connection.Open();

                    return await connection.QueryAsync<RowIdCodeData>("SELECT [acSubject] AS [Code], [anQId] AS [Id] FROM [dbo].[tHE_SetSubj] WHERE [acSubject] IN @codes", new { codes });
                }
            }
            catch (SqlException e)
            {
                return null;
            }
        }

        public async Task<IEnumerable<RowIdCodeData>> ProcessSubjectsAsync(List<tHE_SetSubj_Db> pantheonSubjectsToInsert, List<tHE_SetSubj_Db> pantheonSubjectsToUpdate)
        {
            try
            {
                var rowIdCodes = new List<RowIdCodeData>();

                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    connection.Open();
                    using (var transaction = connection.BeginTransaction())
                    {
                    foreach (var subject in pantheonSubjectsToInsert)
                    {
                        int resultInsertId = await connection.ExecuteScalarAsync<int>(_INSERT_SUBJECT_QUERY, subject, transaction);
                        rowIdCodes.Add(new RowIdCodeData { Id = resultInsertId, Code = subject.acSubject });
                    }

                    if (pantheonSubjectsToUpdate.Any())
                    {
                        await connection.ExecuteAsync(_UPDATE_SUBJECT_QUERY, pantheonSubjectsToUpdate, transaction);
                    }

                    transaction.Commit();
                    return rowIdCodes;
                    }
                }
            }
            catch (SqlException e)
            {
                return null;
            }
        }
    }
}
