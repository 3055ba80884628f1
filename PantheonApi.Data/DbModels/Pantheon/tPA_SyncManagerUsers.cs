/*
 * Plain data class for a user with anQId, first and last names, a username, and salt and key
 * stored as byte arrays.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
  public class tPA_SyncManagerUsers
    {
        public int anQId { get; set; }
        public string acFirstName { get; set; }
        public string acLastName { get; set; }
        public string acUsername { get; set; }
        public byte[] acPasswordSalt { get; set; }
        public byte[] acPasswordKey { get; set; }
    }
}
