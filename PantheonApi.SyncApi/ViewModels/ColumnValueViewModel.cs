using System.Collections.Generic;
using PantheonApi.Data.DbModels.Pantheon;

namespace PantheonApi.SyncApi.ViewModels
{
    public class ColumnValueViewModel : tPA_SyncFilterColumnValue
    {
        public string SourceTableName { get { return acSourceTableName; } set { acSourceTableName = value; } }
        public IEnumerable<string> ColumnNamesList { get; set; }
        public IEnumerable<string> DocumentTypesList { get; set; }
        public IEnumerable<tPA_SyncServer> DeviceIdsList { get; set; }
    }
}
