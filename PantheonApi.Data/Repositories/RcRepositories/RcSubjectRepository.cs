/*
 * Reads, inserts, updates and soft-deletes rows of [dbo].[tRA_SetSubj] for one site, using Dapper
 * over a fresh SqlConnection per call. Each SELECT is built by joining the shared site-filtered
 * prefix with AND fragments, then an ORDER BY and optional paging. Read, update and delete methods
 * catch every exception, write it through RcMasterRepository.InsertSyncErrorLog, and return null
 * or -1 instead of throwing. InsertSubjects does not catch errors; it inserts each subject
 * together with a tRA_SyncDataMapping row that links the new local id to the subject's PantheonId.
 */
using PantheonApi.Common;
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.Repositories.Queries;
using PantheonApi.Data.Repositories.RcRepositories.Master;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Transactions;
using Dapper;

namespace PantheonApi.Data.Repositories.RcRepositories
{
    public class RcSubjectRepository
    {
        /// <summary>
        /// Each method opens its own connection from this string, so no connection or transaction
        /// is shared between calls.
        /// </summary>
        private readonly string _connectionString;

        private const string _SUBJECTS_SELECT_COLUMNS = @"[partner_id],[partner_uid],[site_id],[oib],[name],[first_name],[last_name],[street],[street_num],[zip_code],[town],[region],[is_vat],[margin],[version_uts],[code],[is_active],[email],[acBuyer],[acSupplier],[acWarehouse],[acDept],[system_version_uts],[anCountryId]";

        /// <summary>
        /// Base query for all filtered reads; it ends in an open WHERE on site, so every fragment
        /// appended after it must start with AND.
        /// </summary>
        private const string _SUBJECTS_SELECT_PREFIX = @"
            SELECT [partner_id],[partner_uid],[site_id],[oib],[name],[first_name],[last_name],[street],[street_num],[zip_code],[town],[region],[is_vat],[margin],[version_uts],[code],[is_active],[email],[acBuyer],[acSupplier],[acWarehouse],[acDept],[system_version_uts],[anCountryId]
            FROM [dbo].[tRA_SetSubj] 
            WHERE [site_id] = @siteId ";
        /// <summary>
        /// Rows whose acWarehouse is NULL are dropped too, because a NULL compared with &lt;&gt;
        /// yields unknown in SQL.
        /// </summary>
        private const string _SUBJECTS_SELECT_WITHOUT_WAREHOUSES_AND_SUFIX = @" 
            AND [acWarehouse] <> 'Y' ";
        /// <summary>
        /// A NULL bound leaves that side open, and the window is (from, to]: with from 10:00 and to
        /// 11:00, a row stamped 11:00 is read and one stamped 10:00 is not, so the next call can
        /// start from this call's to without reading a row twice.
        /// </summary>
        private const string _SUBJECTS_SELECT_CHANGED_AND_SUFIX = @"
            AND (@from IS NULL OR [system_version_uts] > @from) 
            AND (@to IS NULL OR [system_version_uts] <= @to) ";
        /// <summary>
        /// Gives a fixed row order so skip/take pages stay consistent between calls; it must come
        /// after all AND fragments and before any paging clause.
        /// </summary>
        private const string _SUBJECTS_ORDER_BY_SUFIX = @"
            ORDER BY [partner_id] ASC ";

        private const string _SUBJECTS_SELECT_BY_CODES_AND_SUFIX = @"
            AND LOWER([code]) IN @codes ";

        private const string _SUBJECTS_SELECT_BY_IDS_AND_SUFIX = @"
            AND [partner_id] IN @ids ";
        /// <summary>
        /// Picks the warehouse subject with the lowest partner_id for the site.
        /// </summary>
        private const string _SUBJECTS_SELECT_DEFAULT_WAREHOUSE_QUERY = @"
            SELECT TOP 1 [partner_id],[partner_uid],[site_id],[oib],[name],[first_name],[last_name],[street],[street_num],[zip_code],[town],[region],[is_vat],[margin],[version_uts],[code],[is_active],[email],[acBuyer],[acSupplier],[acWarehouse],[acDept],[system_version_uts],[anCountryId]
            FROM [dbo].[tRA_SetSubj]
            WHERE [site_id] = @siteId AND [acWarehouse] = 'Y'
            ORDER BY [partner_id] ASC
            ";

        /// <summary>
        /// partner_id is left out of the column list; InsertSubjects later reads the new value back
        /// with SCOPE_IDENTITY(), and its value array must follow these 23 columns in this order.
        /// </summary>
        private readonly string _SUBJECTS_INSERT_PREFIX = @"
            INSERT INTO [dbo].[tRA_SetSubj]
            ([partner_uid],[site_id],[oib],[name],[first_name],[last_name],[street],[street_num],[zip_code],[town],[region],[is_vat],[margin],[version_uts],[code],[is_active],[email],[acBuyer],[acSupplier],[acWarehouse],[acDept],[system_version_uts],[anCountryId])
            VALUES ";

        public RcSubjectRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Returns null on any failure after logging it, so callers must tell null (error) from an
        /// empty result (no match).
        /// </summary>
        public async Task<IEnumerable<tRA_SetSubj>> GetSubjectsByCodeAsync(int localSiteId, IEnumerable<string> codes)
        {
            try
            {
                var lowerCodes = codes.Select(x => x.ToLower()); // Lower because IN clause in query is case sensitive.

                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    // Lowering both sides makes the match case-insensitive: a stored code "AB1" is
                    // found by a requested "ab1" or "Ab1".
                    var query = _SUBJECTS_SELECT_PREFIX + _SUBJECTS_SELECT_BY_CODES_AND_SUFIX;
                    conn.Open();
                    return await conn.QueryAsync<tRA_SetSubj>(query, new { siteId = localSiteId, codes = lowerCodes });
                }
            }
            catch (SqlException sqlExc)
            {
                // Errors are logged with no id and swallowed; the method then reports failure only
                // through its null return.
                var masterRepo = new RcMasterRepository();
                await masterRepo.InsertSyncErrorLog(null, sqlExc.Message, "Error loading tRA_SetSubj by code.", DateTime.Now);
                return null;
            }
            catch (Exception genericExc)
            {
                var masterRepo = new RcMasterRepository();
                await masterRepo.InsertSyncErrorLog(null, genericExc.Message, "General error while loading tRA_SetSubj by code.", DateTime.Now);
                return null;
            }
        }

        /// <summary>
        /// Same pattern as the code lookup, filtered by partner_id through Dapper's IN list
        /// expansion; failures are logged and return null.
        /// </summary>
        public async Task<IEnumerable<tRA_SetSubj>> GetSubjectsByIdsAsync(int localSiteId, IEnumerable<int> ids)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    var query = _SUBJECTS_SELECT_PREFIX + _SUBJECTS_SELECT_BY_IDS_AND_SUFIX;
                    conn.Open();
                    return await conn.QueryAsync<tRA_SetSubj>(query, new { siteId = localSiteId, ids = ids });
                }
            }
            catch (SqlException sqlExc)
            {
                var masterRepo = new RcMasterRepository();
                await masterRepo.InsertSyncErrorLog(null, sqlExc.Message, "Error loading tRA_SetSubj by code.", DateTime.Now);
                return null;
            }
            catch (Exception genericExc)
            {
                var masterRepo = new RcMasterRepository();
                await masterRepo.InsertSyncErrorLog(null, genericExc.Message, "General error while loading tRA_SetSubj by code.", DateTime.Now);
                return null;
            }
        }

        /// <summary>
        /// Reads non-warehouse subjects changed inside the optional version window, ordered by
        /// partner_id and optionally paged.
        /// </summary>
        public async Task<IEnumerable<tRA_SetSubj>> GetSubjectsAsync(int localSiteId, DateTime? from, DateTime? to, int? skip, int? take)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                try
                {
                    var query = _SUBJECTS_SELECT_PREFIX + _SUBJECTS_SELECT_WITHOUT_WAREHOUSES_AND_SUFIX
                        + _SUBJECTS_SELECT_CHANGED_AND_SUFIX + _SUBJECTS_ORDER_BY_SUFIX;

                    if (skip.HasValue) // If skip is not NULL, we have options for pagination. Take is optional.
                    {
                        // Paging is added only when skip is given; the helper's output depends
                        // only on whether take is given, and skip and take are sent as parameters
                        // below.
                        query += QueryHelper.GenerateSkipTakeClauseSimple(take.HasValue); // Fetch all take values - if take param is not passed.
                    }

                    conn.Open();
                    // Null from, to, skip or take are sent as SQL NULL, which the fragment's IS
                    // NULL checks use to drop that bound.
                    return await conn.QueryAsync<tRA_SetSubj>(query, new { from = from, to = to, skip = skip, take = take, siteId = localSiteId });
                }
                catch (SqlException sqlExc)
                {
                    var masterRepo = new RcMasterRepository();
                    await masterRepo.InsertSyncErrorLog(null, sqlExc.Message, "Error loading tRA_SetSubj.", DateTime.Now);
                    return null;
                }
                catch (Exception genericExc)
                {
                    var masterRepo = new RcMasterRepository();
                    await masterRepo.InsertSyncErrorLog(null, genericExc.Message, "General error while loading tRA_SetSubj.", DateTime.Now);
                    return null;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns how many subjects were inserted; an exception stops the loop and propagates, and
        /// subjects already committed before it stay inserted.
        /// </summary>
        public async Task<int> InsertSubjects(IEnumerable<tRA_SetSubj> subjects)
        {
            int numberOfRowsAffected = 0;

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                foreach (var subject in subjects)
                {
                    // Each subject gets its own INSERT statement and round trip, so one bad row
                    // does not undo earlier ones.
                    var query = new StringBuilder(_SUBJECTS_INSERT_PREFIX).Append(" (");

                    // Values are written into the SQL text as literals; text fields pass through
                    // EscapeSingleQuotes before formatting, while site_id and anCountryId are
                    // written with plain ToString().
                    var values = new[] {
                        subject.partner_uid.ToSqlNotNullString(),
                        subject.site_id.ToString(),
                        subject.oib.EscapeSingleQuotes().ToSqlString(),
                        subject.name.EscapeSingleQuotes().ToSqlNotNullString(),
                        subject.first_name.EscapeSingleQuotes().ToSqlString(),
                        subject.last_name.EscapeSingleQuotes().ToSqlString(),
                        subject.street.EscapeSingleQuotes().ToSqlString(),
                        subject.street_num.EscapeSingleQuotes().ToSqlString(),
                        subject.zip_code.EscapeSingleQuotes().ToSqlString(),
                        subject.town.EscapeSingleQuotes().ToSqlString(),
                        subject.region.EscapeSingleQuotes().ToSqlString(),
                        subject.is_vat.ToSqlNotNullString(),
                        subject.margin.ToSqlString(),
                        subject.version_uts.ToSqlString(),
                        subject.code.EscapeSingleQuotes().ToSqlNotNullString(),
                        subject.is_active.ToSqlNotNullString(),
                        subject.email.EscapeSingleQuotes().ToSqlString(),
                        subject.acBuyer.ToSqlNotNullString(),
                        subject.acSupplier.ToSqlNotNullString(),
                        subject.acWarehouse.ToSqlNotNullString(),
                        subject.acDept.ToSqlNotNullString(),
                        subject.system_version_uts.ToSqlString(),
                        subject.anCountryId.ToString()
                    };

                    // The trailing SELECT SCOPE_IDENTITY() makes the batch return the partner_id
                    // generated by this INSERT, which becomes local_id in the mapping row.
                    query.Append(String.Join(",", values))
                        .Append(");  SELECT SCOPE_IDENTITY();");

                    const string insertDataMappingQuery = @"
                            INSERT INTO [dbo].[tRA_SyncDataMapping] ([table_name], [local_id], [pantheon_id])
                            VALUES (@table_name, @local_id, @pantheon_id);
                        ";

                    // AsyncFlowOption.Enabled lets the ambient transaction follow the awaits
                    // below; without it the scope would not carry across them.
                    using (TransactionScope transaction = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                    {
                        // Dapper opens the closed connection for this call, inside the scope, and
                        // converts the scalar result to int.
                        var insertedId = await conn.ExecuteScalarAsync<int>(query.ToString());
                        var dataMapping = new tRA_SyncDataMapping
                        {
                            local_id = insertedId,
                            pantheon_id = subject.PantheonId,
                            table_name = "tRA_SetSubj"
                        };

                        // Complete is reached only after both inserts succeed; if either throws,
                        // the scope is disposed without it and the pair is not committed.
                        await conn.ExecuteAsync(insertDataMappingQuery, dataMapping);
                        transaction.Complete();
                        // Counted only after Complete, so the total reflects subjects whose insert
                        // and mapping both ran.
                        numberOfRowsAffected += 1;
                    }
                }

                return numberOfRowsAffected;
            }
        }

        /// <summary>
        /// Returns the lowest-id warehouse subject for the site, null when none exists, or null
        /// after logging an error.
        /// </summary>
        public async Task<tRA_SetSubj> GetDefaultWarehouseAsync(int localSiteId)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    var query = _SUBJECTS_SELECT_DEFAULT_WAREHOUSE_QUERY;
                    conn.Open();
                    var warehouses = await conn.QueryAsync<tRA_SetSubj>(query, new { siteId = localSiteId });

                    if (warehouses == null)
                    {
                        return null;
                    }

                    // The query uses TOP 1, so at most one row is here; FirstOrDefault yields null
                    // when the site has no warehouse subject.
                    return warehouses.FirstOrDefault();
                }
            }
            catch (SqlException sqlExc)
            {
                var masterRepo = new RcMasterRepository();
                await masterRepo.InsertSyncErrorLog(null, sqlExc.Message, "Error loading tRA_SetSubj by code.", DateTime.Now);
                return null;
            }
            catch (Exception genericExc)
            {
                var masterRepo = new RcMasterRepository();
                await masterRepo.InsertSyncErrorLog(null, genericExc.Message, "General error while loading tRA_SetSubj by code.", DateTime.Now);
                return null;
            }
        }

        /// <summary>
        /// Sends all updates as one batch; the result is the affected row count, or -1 after a
        /// logged error.
        /// </summary>
        public async Task<int> UpdateSubjects(IEnumerable<tRA_SetSubj> subjects)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                try
                {
                    var query = new StringBuilder();
                    // Only the columns listed are overwritten; partner_uid, site_id, first_name,
                    // last_name, street_num, region, margin and email keep their stored values.
                    foreach (var subject in subjects)
                    {
                        // Each statement ends with "; " and targets a single row by partner_id, so
                        // the statements can be run back to back in one command.
                        query.Append("UPDATE [dbo].[tRA_SetSubj] SET ")
                        .Append("[oib] = ").Append(subject.oib.EscapeSingleQuotes().ToSqlString())
                        .Append(",[name] = ").Append(subject.name.EscapeSingleQuotes().ToSqlNotNullString())
                        .Append(",[street] = ").Append(subject.street.EscapeSingleQuotes().ToSqlString())
                        .Append(",[is_vat] = ").Append(subject.is_vat.ToSqlNotNullString())
                        .Append(",[version_uts] = ").Append(subject.version_uts.ToSqlString())
                        .Append(",[code] = ").Append(subject.code.EscapeSingleQuotes().ToSqlNotNullString())
                        .Append(",[is_active] = ").Append(subject.is_active.ToSqlNotNullString())
                        .Append(",[acBuyer] = ").Append(subject.acBuyer.ToSqlNotNullString())
                        .Append(",[acSupplier] = ").Append(subject.acSupplier.ToSqlNotNullString())
                        .Append(",[acWarehouse] = ").Append(subject.acWarehouse.ToSqlNotNullString())
                        .Append(",[acDept] = ").Append(subject.acDept.ToSqlNotNullString())
                        .Append(",[town] = ").Append(subject.town.EscapeSingleQuotes().ToSqlString())
                        .Append(",[zip_code] = ").Append(subject.zip_code.EscapeSingleQuotes().ToSqlString())
                        .Append(",[system_version_uts] = ").Append(subject.system_version_uts.ToSqlString())
                        .Append(",[anCountryId] = ").Append(subject.anCountryId.ToString())
                        .AppendFormat(" WHERE [partner_id] = {0}; ", subject.partner_id.ToString());
                    }

                    conn.Open();
                    // An empty subjects list leaves the command text empty, which the provider
                    // rejects, so that case ends in the general catch and returns -1.
                    return await conn.ExecuteAsync(query.ToString());
                }
                catch (SqlException sqlEx)
                {
                    var masterRepo = new RcMasterRepository();
                    await masterRepo.InsertSyncErrorLog(null, sqlEx.Message, "Error updating subjects.", DateTime.Now);
                    // -1 keeps a failure apart from a batch that ran but matched 0 rows.
                    return -1;
                }
                catch (Exception ex)
                {
                    var masterRepo = new RcMasterRepository();
                    await masterRepo.InsertSyncErrorLog(null, ex.Message, "General error while updating subjects.", DateTime.Now);
                    return -1;
                }
                finally
                {
                    conn.Close();
                }
            }
        }


        /// <summary>
        /// Soft delete: rows are kept and marked inactive, and both version stamps are updated so
        /// the change lands in later changed-row reads.
        /// </summary>
        public async Task<int> DeleteSubjects(IEnumerable<tRA_SetSubj> subjects)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                try
                {
                    var query = new StringBuilder();
                    foreach (var subject in subjects)
                    {
                        // is_active is fixed to 'N'; only the version stamps come from the passed
                        // subject, so other fields need not be filled.
                        query.Append("UPDATE [dbo].[tRA_SetSubj] SET ")
                        .Append("[is_active] = 'N'")
                        .Append(",[version_uts] = ").Append(subject.version_uts.ToSqlString())
                        .Append(",[system_version_uts] = ").Append(subject.system_version_uts.ToSqlString())
                        .AppendFormat(" WHERE [partner_id] = {0}; ", subject.partner_id.ToString());
                    }

                    conn.Open();
                    // Returns the total rows updated across the batch; a partner_id that does not
                    // exist adds nothing to the count.
                    return await conn.ExecuteAsync(query.ToString());
                }
                catch (SqlException sqlEx)
                {
                    var masterRepo = new RcMasterRepository();
                    await masterRepo.InsertSyncErrorLog(null, sqlEx.Message, "Error deleting (setting inactive) subjects.", DateTime.Now);
                    // As in UpdateSubjects, errors are logged and reported as -1 rather than
                    // thrown.
                    return -1;
                }
                catch (Exception ex)
                {
                    var masterRepo = new RcMasterRepository();
                    await masterRepo.InsertSyncErrorLog(null, ex.Message, "General error while deleting (setting inactive) subjects.", DateTime.Now);
                    return -1;
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }
}
