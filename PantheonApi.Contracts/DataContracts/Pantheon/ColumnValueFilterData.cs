/*
 * Carries one column-value filter: a source table and column, a ColumnFilterType, an untyped
 * object Value, and DocType and Criteria strings.
 */
using PantheonApi.Common;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class ColumnValueFilterData
    {
        public int FilterId { get; set; }

        public string SourceColumnName { get; set; }

        public string SourceTableName { get; set; }

        public ColumnFilterType Type { get; set; }

        public object Value { get; set; }

        public string DocType { get; set; }

        public string Criteria { get; set; }
    }
}
