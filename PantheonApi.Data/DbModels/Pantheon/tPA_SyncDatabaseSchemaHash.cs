/*
 * Plain data class pairing an integer anQId with two strings, acDatabaseVersion and
 * acDatabaseSchemaHash.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_SyncDatabaseSchemaHash
    {
        public int anQId { get; set; }
        public string acDatabaseVersion { get; set; }
        public string acDatabaseSchemaHash { get; set; }
    }
}
