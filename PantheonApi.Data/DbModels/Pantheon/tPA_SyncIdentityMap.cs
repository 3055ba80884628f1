/*
 * Maps a table name to a local and a central anQId, with a long anId as the row key.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_SyncIdentityMap
    {
        public long anId { get; set; }
        public string acTableName { get; set; }
        public int anLocalAnQId { get; set; }
        public int anCentralAnQId { get; set; }
    }
}
