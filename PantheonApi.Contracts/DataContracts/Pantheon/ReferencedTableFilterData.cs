/*
 * Describes a filter that ties a source table column to a column of a referenced table, with a
 * Condition string and a DocTypeColumnName.
 */
namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class ReferencedTableFilterData
    {
        public int FilterId { get; set; }

        public string SourceColumnName { get; set; }

        public string SourceTableName { get; set; }

        public string ReferencedTableColumnName { get; set; }

        public string ReferencedTableName { get; set; }

        public string Condition { get; set; }

        public string DocTypeColumnName { get; set; }
    }
}
