using System;
using System.Collections.Generic;
using System.Linq;
using PantheonSync.Common.Enumerations;

namespace PantheonSync.Common
{
    // One column of a table's primary key as the sync configuration stores it (JSON: column, type, length).
    public class PrimaryKeyDefinitionJsonData
    {
        public string column { get; set; }
        public string type { get; set; }
        public string length { get; set; }
    }

    public static class PrimaryKeyHelper
    {
        // The key shape named by its column types in order, e.g. CHAR, INT -> CharInt.
        public static PrimaryKeyType GetPrimaryKeyType(List<PrimaryKeyDefinitionJsonData> columns)
        {
            var name = string.Concat(columns.Select(c => c.type.ToUpper() == "INT" ? "Int" : c.type.ToUpper() == "DATETIME" ? "DateTime" : "Char"));
            return (PrimaryKeyType)Enum.Parse(typeof(PrimaryKeyType), name);
        }
    }
}
