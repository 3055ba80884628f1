/*
 * Records key changes for one table with the given column names: string maps from old to new and
 * from new to old, and composite key values by identifier.
 */
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts
{
    public class PrimaryKeyChanges
    {
        public PrimaryKeyChanges(string[] columnNames)
        {
            // Stores the caller's array reference; the three dictionaries start empty.
            ColumnNames = columnNames;
            OldToNewChanges = new Dictionary<string, string>();
            NewToOldChanges = new Dictionary<string, string>();
            Keys = new Dictionary<string, CompositePrimaryKeyValue>();
        }

        public string[] ColumnNames { get; private set; }
        public Dictionary<string, string> OldToNewChanges { get; private set; }
        public Dictionary<string, string> NewToOldChanges { get; private set; }
        public Dictionary<string, CompositePrimaryKeyValue> Keys { get; private set; }
    }
}
