using System.Collections.Generic;
using PantheonApi.Data.DbModels.Pantheon;

namespace PantheonApi.SyncApi.ViewModels
{
    public class DropdownDataViewModel
    {
        public IEnumerable<string> ColumnNamesList { get; set; }
        public IEnumerable<string> DocTypesList { get; set; }
        public IEnumerable<tPA_SyncServer> DeviceIdsList { get; set; }
        public IEnumerable<string> ReferenceTablesList { get; set; }
    }
}
