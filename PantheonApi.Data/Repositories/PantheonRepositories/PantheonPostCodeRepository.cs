/*
 * Finds post-code rows in the_setpostcode whose acPost is a two-character prefix, a hyphen and one
 * of the given codes, building one parameterised LIKE term per code. Failures are written to the
 * sync error log through RcMasterRepository and returned to the caller as null.
 */
using Dapper;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.RcRepositories;
using PantheonApi.Data.Repositories.RcRepositories.Master;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    public class PantheonPostCodeRepository
    {
        private readonly string _connectionString;

        public PantheonPostCodeRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<IEnumerable<tHE_SetPostCode>> GetPostCodeData(IEnumerable<string> postCodes)
        {
            // An empty input would leave a bare WHERE, so an empty list is returned before any SQL
            // is built.
            if (!postCodes.Any())
                return new List<tHE_SetPostCode>();

            const string selectQuery =
                @"
                SELECT acPost 
                FROM dbo.the_setpostcode
                WHERE 
            ";
            StringBuilder queryBuilder = new StringBuilder(selectQuery);

            var parametersDict = new DynamicParameters();
            int i = 0;
            List<string> likes = new List<string>();
            // Parameters are numbered from 1 as pc_1, pc_2, and each adds a term such as '__-' +
            // @pc_1: code 1000 matches AB-1000 but not ABC-1000 or AB1000. A % or _ inside a code
            // still acts as a LIKE wildcard.
            foreach (string code in postCodes)
            {
                i++;
                string paramKey = String.Format("pc_{0}", i);
                likes.Add("(acPost LIKE '__-' + @" + paramKey + ")");
                parametersDict.Add(paramKey, code);
            }

            // The OR terms are wrapped in one pair of parentheses, giving WHERE ((...) OR (...)).
            queryBuilder.Append("(").Append(string.Join(" OR ", likes)).Append(")");

            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    connection.Open();

                    // Only acPost is selected, so every other member of tHE_SetPostCode keeps its
                    // default value.
                    IEnumerable<tHE_SetPostCode> result = await connection.QueryAsync<tHE_SetPostCode>(queryBuilder.ToString(), parametersDict);
                    connection.Close();

                    return result;
                }
            }
            catch (SqlException e)
            {
                RcMasterRepository rcMasterRepository = new RcMasterRepository();
                await rcMasterRepository.InsertSyncErrorLog(0, e.Message, "Error RC: While loading PA postal codes.", DateTime.Now);

                return null;
            }
            catch (Exception e)
            {
                RcMasterRepository rcMasterRepository = new RcMasterRepository();
                await rcMasterRepository.InsertSyncErrorLog(0, e.Message, "Error RC: General error while loading PA postal codes.", DateTime.Now);

                return null;
            }
        }
    }
}
