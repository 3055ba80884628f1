/*
 * Plain data class for a queue row with a table name, a primary key held as text, a direction, a
 * type and a cycle id that may be null.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_SyncReferenceUpdateQueue
    {
        public int anId { get; set; }
        public string acTableName { get; set; }
        public string acPrimaryKeyId { get; set; }
        public string acTransferDirection { get; set; }
        public int? anTransferCycleId { get; set; }
        public string acType { get; set; }
    }
}
