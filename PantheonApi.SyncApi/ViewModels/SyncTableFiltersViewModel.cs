using System.Collections.Generic;

namespace PantheonApi.SyncApi.ViewModels
{
    public class SyncTableFiltersViewModel
    {
        public string TableName { get; set; }
        public ColumnValueViewModel ColumnValueModel { get; set; }
        public ReferencedTableViewModel ReferenceTableModel { get; set; }
        public IEnumerable<ColumnValueViewModel> SyncFilterColumnValueData { get; set; }
        public IEnumerable<ReferencedTableViewModel> SyncFilterReferencedTableData { get; set; }
    }
}
