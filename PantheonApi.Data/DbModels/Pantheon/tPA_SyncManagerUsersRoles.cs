/*
 * Link row joining an anUserId to an anRoleId, with its own anQId.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
  public class tPA_SyncManagerUsersRoles
    {
        public int anQId { get; set; }
        public int anUserId { get; set; }
        public int anRoleId { get; set; }
    }
}
