namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_SyncServer
    {
        public int anQId { get; set; }
        public string acDatabaseName { get; set; }
        public string acDocType { get; set; }
    }
}
