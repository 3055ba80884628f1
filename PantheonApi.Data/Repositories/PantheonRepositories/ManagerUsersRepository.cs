/*
 * Reads and writes manager users, roles and their user-role links in a SQL Server database through
 * Dapper. Each public method gets its SQL text from a private helper, opens its own connection
 * from the configured connection string, and passes values as named parameters whose property
 * names match the @ placeholders. Reads return mapped rows or null. Writes return an empty string
 * on success and the SqlException message on a database error, so callers must check the returned
 * text rather than catch.
 */
using System.Linq;
using Dapper;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using System.Data.SqlClient;
using System.Collections.Generic;
using PantheonApi.Contracts.DataContracts.Pantheon;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    /// <summary>
    /// Holds no state between calls, so one instance can serve any number of calls in sequence.
    /// </summary>
    public class ManagerUsersRepository: IManagerUsersRepository
    {
        public ManagerUsersRepository() { }

        #region TPASYNCMANAGERUSERS
        /// <summary>
        /// Returns the first row whose acUsername equals the argument, or null when none matches,
        /// via FirstOrDefault.
        /// </summary>
        public tPA_SyncManagerUsers GetUserByUsername(string username)
        {
            var query = GetTpaSyncManagerUserQuery();

            using (var conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();
                var result = conn.Query<tPA_SyncManagerUsers>(
                    query,
                    new
                    {
                        username = username
                    }).FirstOrDefault();

                return result;
            }
        }
        /// <summary>
        /// Stores the given salt and key as they are; the row's anQId is not set here and is not
        /// read back.
        /// </summary>
        public string InsertNewUser(tPA_SyncManagerUsers user)
        {
            var query = InsertNewUserQuery();
            var connectionString = GetConnectionString();
            string sqlerror = string.Empty;

            using (var conn = new SqlConnection(connectionString))
            {
                // The open happens outside the try, so a failure to connect throws instead of
                // coming back as message text.
                conn.Open();

                try
                {
                    var result = conn.Execute(query, new
                    {
                        username = user.acUsername,
                        firstname = user.acFirstName,
                        lastname = user.acLastName,
                        passwordSalt = user.acPasswordSalt,
                        passwordKey = user.acPasswordKey
                    });

                }
                catch (SqlException e)
                {
                    // Only SqlException is caught; any other exception still reaches the caller.
                    sqlerror = e.Message;
                }
            }
            return sqlerror;
        }
        #endregion

        #region TPASYNCMANAGERROLES
        /// <summary>
        /// Matches the name exactly as passed; yields null when no role has that name.
        /// </summary>
        public tPA_SyncManagerRoles GetRoleByName(string RoleName)
        {
            var query = GetTpaSyncManagerRoleQuery();

            using (var conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();
                var result = conn.Query<tPA_SyncManagerRoles>(
                    query,
                    new
                    {
                        roleName = RoleName
                    }).FirstOrDefault();

                return result;
            }

        }
        #endregion

        #region USERSROLES
        /// <summary>
        /// Dapper buffers Query results by default, so the rows are read before the connection is
        /// disposed.
        /// </summary>
        public IEnumerable<UsersRoles> GetRolesByUserId(int userId)
        {
            var query = GetTpaSyncManagerRolesQuery();

            using (var conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();
                var result = conn.Query<UsersRoles>(
                    query,
                    new
                    {                        
                        userId = userId,
                    });

                return result;
            }
        }       
        /// <summary>
        /// A database error, such as a constraint violation, comes back as the message text instead
        /// of an exception.
        /// </summary>
        public string AssignRoleToUser(int userId, int roleId)
        {
            var query = InsertUserRoleQuery();
            var connectionString = GetConnectionString();
            string sqlerror = string.Empty;

            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                try
                {
                    var result = conn.Execute(query, new
                    {
                        userId = userId,
                        roleId = roleId,
                    });

                }
                catch (SqlException e)
                {
                    sqlerror = e.Message;
                }
            }

            return sqlerror;
        }
        #endregion

        /// <summary>
        /// The query leaves out the salt and key columns, so those properties keep their default
        /// values on each returned user.
        /// </summary>
        public IEnumerable<tPA_SyncManagerUsers> GetUsers()
        {
            var query = GetTpaSyncManagerUsersQuery();

            using (var conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();
                var result = conn.Query<tPA_SyncManagerUsers>(query);
                return result;
            }
        }
        /// <summary>
        /// Finds the row by anQId alone; if no row has that id, nothing changes and the empty
        /// success string is still returned.
        /// </summary>
        public string ChangePassword(tPA_SyncManagerUsers user)
        {
            var query = UpdateTpaSyncManagerUserPasswordQuery();
            var connectionString = GetConnectionString();
            string sqlerror = string.Empty;

            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                try
                {
                    var result = conn.Execute(query, new
                    {
                        id = user.anQId,
                        passwordKey = user.acPasswordKey,
                        passwordSalt = user.acPasswordSalt
                    });

                }
                catch (SqlException e)
                {
                    sqlerror = e.Message;
                }
            }

            return sqlerror;
        }

        #region "helper methods"
        /// <summary>
        /// Read on every call, so each method depends on this named entry being present in the
        /// application configuration.
        /// </summary>
        private string GetConnectionString()
        {
            return System.Configuration.ConfigurationManager.ConnectionStrings[" telbevia - CentralDBConnection"].ConnectionString;
        }
        private string GetTpaSyncManagerUserQuery()
        {
            var query = $@"
                SELECT 
                    anQId, acFirstName, acLastName, acUsername, acPasswordSalt, acPasswordKey
                FROM 
                    dbo.tPA_SyncManagerUsers
                WHERE acUsername = @username
            ";

            return query;
        }
        private string InsertNewUserQuery()
        {
            var query = $@"
                INSERT INTO dbo.tPA_SyncManagerUsers (acFirstName, acLastName, acUsername, acPasswordSalt, acPasswordKey)
                VALUES (@firstname, @lastname, @username, @passwordSalt, @passwordKey);
            ";

            return query;
        }
        private string GetTpaSyncManagerRoleQuery()
        {
            var query = $@"
                SELECT 
                    anQId, acRoleName
                FROM 
                    dbo.tPA_SyncManagerRoles
                WHERE acRoleName = @roleName
            ";

            return query;
        }
        /// <summary>
        /// The inner join drops any link row whose anRoleId has no matching role, so a user can get
        /// fewer roles than links.
        /// </summary>
        private string GetTpaSyncManagerRolesQuery()
        {
            var query = $@"
                SELECT a.anQId, a.anRoleId, a.anUserId, b.acRoleName
                FROM tPA_SyncManagerUsersRoles a
                JOIN tPA_SyncManagerRoles b on a.anRoleId = b.anQId
                WHERE a.anUserId = @userId 
            ";

            return query;
        }
        private string InsertUserRoleQuery()
        {
            var query = $@"
                INSERT INTO dbo.tPA_SyncManagerUsersRoles (anUserId, anRoleId)
                VALUES (@userId, @roleId);
            ";

            return query;
        }
        /// <summary>
        /// Has no WHERE clause, so every user row is returned.
        /// </summary>
        private string GetTpaSyncManagerUsersQuery()
        {
            var query = $@"
                SELECT 
                    anQId, acFirstName, acLastName, acUsername
                FROM 
                    dbo.tPA_SyncManagerUsers
                ";

            return query;
        }
        private string UpdateTpaSyncManagerUserPasswordQuery()
        {
            // Sets salt and key together in one statement, so a row never holds a new key paired
            // with an old salt.
            var query = $@"
                UPDATE 
                    dbo.tPA_SyncManagerUsers SET
                    acPasswordSalt = @passwordSalt, acPasswordKey = @passwordKey
                WHERE anQId = @id;
            ";

            return query;
        }
        #endregion
    }
}
