/*
 * Reads the country name and ISO code of every row in tHE_SetCountry through Dapper, mapping
 * columns onto tHE_SetCountry_Db by name, over a fresh connection per call.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Dapper;
using PantheonApi.Data.DbModels.Pantheon;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    public class PantheonCountryRepository
    {
        private readonly string _connectionString;

        private const string _SELECT_COUNTRIES_QUERY =
            @"
            SELECT  acCountry
    	            ,acISOCode
            FROM    tHE_SetCountry; ";

        public PantheonCountryRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<IEnumerable<tHE_SetCountry_Db>> GetCountryAsync()
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    string query = _SELECT_COUNTRIES_QUERY;

                    connection.Open();

                    return await connection.QueryAsync<tHE_SetCountry_Db>(query);
                }
            }
            catch (SqlException e)
            {
                // A SqlException from opening or querying is swallowed and null is returned, so
                // callers must tell null (failure) apart from an empty sequence (no rows).
                return null;
            }
        }
    }
}
