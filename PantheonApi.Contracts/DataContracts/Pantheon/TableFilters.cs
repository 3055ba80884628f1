/*
 * Bundles column-value and referenced-table filter sequences with the BaseManagerResponse fields.
 */
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class TableFilters : BaseManagerResponse
    {
        public IEnumerable<ColumnValueFilterData> ColumnValueFilters { get; set; }

        public IEnumerable<ReferencedTableFilterData> ReferencedTableFilters { get; set; }
    }
}
