/*
 * Contract for manager users and roles: lookups by username, role name and user id, a user
 * listing, and writes that insert a user, assign a role or change a password.
 */
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Contracts.DataContracts.Pantheon;
using System.Collections.Generic;
namespace PantheonApi.Data.Repositories.PantheonRepositories.Interfaces
{
   public interface IManagerUsersRepository
    {
        tPA_SyncManagerUsers GetUserByUsername(string username);
        /// <summary>
        /// InsertNewUser, AssignRoleToUser and ChangePassword each return a string rather than the
        /// affected row.
        /// </summary>
        string InsertNewUser(tPA_SyncManagerUsers user);
        IEnumerable<UsersRoles> GetRolesByUserId(int userId);
        tPA_SyncManagerRoles GetRoleByName(string RoleName);
        string AssignRoleToUser(int userId, int roleId);
        IEnumerable<tPA_SyncManagerUsers> GetUsers();
        string ChangePassword(tPA_SyncManagerUsers user);
    }
}
