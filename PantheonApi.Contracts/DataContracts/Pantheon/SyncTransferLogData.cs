/*
 * One log entry: type, table name, message, exception text and data, all strings, with a DateTime
 * Created stamp.
 */
using System;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class SyncTransferLogData
    {
        public int Id { get; set; }

        public string LogType { get; set; }

        public string TableName { get; set; }

        public string Message { get; set; }

        public string Exception { get; set; }

        public string Data { get; set; }

        public DateTime Created { get; set; }
    }
}
