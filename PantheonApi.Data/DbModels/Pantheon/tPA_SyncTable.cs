/*
 * Plain data class for one table entry: an integer anId, the table name, and five string settings
 * kept as text.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_SyncTable
    {
        public int anId { get; set; }
        public string acTableName { get; set; }
        public string acPrerequisites { get; set; }
        public string acPrimaryKey { get; set; }
        public string acPrimaryKeyUpdateTable { get; set; }
        public string acPrimaryKeyDeleteTable { get; set; }
        public string acLinkTables { get; set; }
    }
}
