/*
 * Wraps a list of table configurations with the BaseManagerResponse fields.
 */
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class TablesSyncConfiguration : BaseManagerResponse
    {
        public List<TableSyncConfiguration> TablesConfiguration { get; set; }
    }
}
