/*
 * Plain data class for a user with a name, a salt and a key as byte arrays, and acDataLink.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
   public class tPA_SyncUsers
    {
        public string acUserName { get; set; }
        public byte[] acPasswordSalt { get; set; }
        public byte[] acPasswordKey { get; set; }
        public string acDataLink { get; set; }
    }
}
