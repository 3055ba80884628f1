/*
 * Plain data holder for the outcome of comparing two data sets: separate DataTables of rows to
 * insert, update, re-key and delete on the source side and on the destination side, plus per-table
 * warning lists and integer id lists tied to deletions. Nothing is initialized here, so every
 * property starts null until a caller assigns it.
 */
using System.Collections.Generic;
using System.Data;
using PantheonApi.Contracts.DataContracts.Pantheon;

namespace PantheonApi.Managers.Helpers
{
    public class MergeResult
    {
        public DataTable SourceInsertData { get; set; }
        public DataTable SourceUpdateData { get; set; }
        public DataTable SourcePkUpdateData { get; set; }

        public DataTable SourceDeleteData { get; set; }

        public DataTable DestinationInsertData { get; set; }
        public DataTable DestinationUpdateData { get; set; }
        public DataTable DestinationPkUpdateData { get; set; }

        public DataTable DestinationDeleteData { get; set; }

        /// <summary>
        /// Key is Table Name
        /// </summary>

        public Dictionary<string, List<SyncTransferLogData>> TransferWarnings { get; set; }

        public List<int> DestinationDeleteAnQIds { get; set; }
        public List<int> SourceDeleteAnQIds { get; set; }
    }
}
