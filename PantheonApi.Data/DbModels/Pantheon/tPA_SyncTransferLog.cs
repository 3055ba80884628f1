/*
 * Plain data class for one transfer log row: anId, then table name, message, exception, type and
 * data as text, a DateTime adCreated, and acClientId.
 */
using System;
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_SyncTransferLog
    {
        public int anId { get; set; }
        public string acTableName { get; set; }
        public string acMessage { get; set; }
        public string acException { get; set; }
        public string acType { get; set; }
        public string acData { get; set; }
        public DateTime adCreated { get; set; }
        public string acClientId { get; set; }
    }
}
