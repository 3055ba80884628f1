using System.Collections.Generic;
using PantheonApi.Data.DbModels.Pantheon;

namespace PantheonApi.SyncApi.ViewModels
{
    public class ReferencedTableViewModel : tPA_SyncFilterReferencedTable
    {
        public string SourceTableName { get { return acSourceTableName; } set { acSourceTableName = value; } }
        public IEnumerable<string> ColumnNamesList { get; set; }
        public IEnumerable<string> ReferencedTablesList { get; set; }
    }
}
