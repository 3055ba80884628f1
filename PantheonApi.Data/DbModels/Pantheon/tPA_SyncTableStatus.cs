/*
 * Plain data class with the per-device table fields anId, anDeviceId, anTableId, abIsSyncEnabled
 * and acTransferDirection, plus TableName, Page and SearchString.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_SyncTableStatus
    {
        public int anId { get; set; }
        public int anDeviceId { get; set; }
        public int anTableId { get; set; }
        public bool abIsSyncEnabled { get; set; }
        public string acTransferDirection { get; set; }
        public string TableName { get; set; }
        public int Page { get; set; }
        public string SearchString { get; set; }
    }
}
