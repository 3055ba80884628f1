using System.Collections.Generic;

namespace PantheonApi.Data.DbModels
{
    // Rows of INFORMATION_SCHEMA.TABLES / COLUMNS as PantheonMetadataRepository selects them.
    public class DbTableMetadata
    {
        public string Catalog { get; set; }
        public string Schema { get; set; }
        public string TableName { get; set; }
        public string Type { get; set; }
        public IEnumerable<DbColumnMetadata> ColumnsMetadata { get; set; }
    }

    public class DbColumnMetadata
    {
        public string Catalog { get; set; }
        public string Schema { get; set; }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public int OrdinalPosition { get; set; }
        public string Type { get; set; }
        public int? CharMaxLength { get; set; }
        public int? NumericPrecision { get; set; }
        public int? NumericScale { get; set; }
        public int? DateTimePrecision { get; set; }
    }
}
