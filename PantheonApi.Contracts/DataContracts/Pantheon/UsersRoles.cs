/*
 * Links a user id to a role id and role name, with its own anQId.
 */
namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class UsersRoles
    {
        public int anQId { get; set; }

        public int anUserId { get; set; }

        public int anRoleId { get; set; }

        public string acRoleName { get; set; }
    }
}
