using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    public class PantheonUserRepository : IPantheonUserRepository
    {
        private const string _SELECT_USER_QUERY = @"
            SELECT [acUserName], [acPasswordSalt], [acPasswordKey], [acDataLink]
            FROM [dbo].[tPA_SyncUsers]
            WHERE [acUserName] = @userName";

        private const string _UPDATE_PASSWORD_QUERY = @"
            UPDATE [dbo].[tPA_SyncUsers]
            SET [acPasswordSalt] = @salt, [acPasswordKey] = @key
            WHERE [acUserName] = @userName";

        private const string _SELECT_LOGINS_QUERY = @"
            SELECT [name] AS Name, [password_hash] AS PasswordHash, [password_hash_algorithm] AS PasswordHashAlgorithm,
                [password_hashed] AS Password_hashed, [password_must_change], [sid], [default_database_name], [default_language_name],
                [is_expiration_checked], [is_policy_checked], [credential], [type], [certificate_name], [asymmetric_key_name], [acLoginScript]
            FROM sys.sql_logins";

        private const string _SELECT_DOC_TYPE_QUERY = @"
            SELECT * FROM [dbo].[tPA_SetDocType] WHERE [acDocType] = @docType";

        private const string _SELECT_SUBJECT_CONTACTS_QUERY = @"
            SELECT * FROM [dbo].[tHE_SetSubjContact]";

        private readonly string _connectionString;

        public PantheonUserRepository()
            : this(System.Configuration.ConfigurationManager.ConnectionStrings[" telbevia - CentralDBConnection"].ConnectionString)
        {
        }

        public PantheonUserRepository(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<DbUser> GetUserByUserName(string userName)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                return (await connection.QueryAsync<DbUser>(_SELECT_USER_QUERY, new { userName })).FirstOrDefault();
            }
        }

        public async Task<object> SetPaswordForUser(string userName, byte[] salt, byte[] key)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                return await connection.ExecuteAsync(_UPDATE_PASSWORD_QUERY, new { userName, salt, key });
            }
        }

        public async Task<IEnumerable<PantheonUser>> GetUsers()
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                return await connection.QueryAsync<PantheonUser>(_SELECT_LOGINS_QUERY);
            }
        }

        public DataTable GetDocTypeTable(string docType) => _getTable(_SELECT_DOC_TYPE_QUERY, new { docType });

        public DataTable GetSubjectContacts() => _getTable(_SELECT_SUBJECT_CONTACTS_QUERY, null);

        private DataTable _getTable(string query, object parameters)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                var table = new DataTable();
                table.Load(connection.ExecuteReader(query, parameters));
                return table;
            }
        }
    }
}
