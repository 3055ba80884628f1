/*
 * Plain data class with an integer anQId and a role name.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
   public class tPA_SyncManagerRoles
    {
        public int anQId { get; set; }
        public string acRoleName { get; set; }
    }
}
