/*
 * Holds two kinds of filter rows. The first gives a source table and column with a value, type,
 * doc type, device and criteria. The second links a source column to a referenced table and column
 * under a condition. Both kinds carry an abActive flag.
 */
using System.Collections.Generic;
namespace PantheonApi.Data.DbModels.Pantheon
{
    /// <summary>
    /// Wrapper carrying both filter sequences; either sequence is null until it is set.
    /// </summary>
    public class tPA_SyncTableFilters
    {
        public IEnumerable<tPA_SyncFilterColumnValue> ColumnValueFilterData { get; set; }
        public IEnumerable<tPA_SyncFilterReferencedTable> ReferencedTableFilterData { get; set; }
    }

    public class tPA_SyncFilterColumnValue
    {
        public int anQId { get; set; }
        public string acSourceTableName { get; set; }
        public string acSourceColumnName { get; set; }
        public string acValue { get; set; }
        public string acType { get; set; }
        public string acDocType { get; set; }
        /// <summary>
        /// anDeviceId is a plain int, so a filter with no device set reads 0.
        /// </summary>
        public int anDeviceId { get; set; }
        public string acCriteria { get; set; }
        public bool abActive { get; set; }
    }

    public class tPA_SyncFilterReferencedTable
    {
        public int anQId { get; set; }
        public string acSourceTableName { get; set; }
        public string acSourceColumnName { get; set; }
        public string acReferencedTableName { get; set; }
        public string acReferencedColumnName { get; set; }
        public string acReferencedDocTypeColumnName { get; set; }
        public string acCondition { get; set; }
        public bool abActive { get; set; }
    }
}
