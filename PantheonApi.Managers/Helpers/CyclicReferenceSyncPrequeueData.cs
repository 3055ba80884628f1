using System.Collections.Generic;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonSync.Common.Enumerations;

namespace PantheonApi.Managers.Helpers
{
    /// <summary>
    /// When we have cyclical table references (
    /// that is, when table A has a foreign key to table B AND table B has a foreign key to table A)
    /// then we can NOT insert a new row into eitehr of the tables without first inserting the row in the other.
    /// This class enforces the correct sequencing of row data to overcome that limitation.
    /// This will work an edge case of more than 2 cyclical tables:
    /// Suppose all tables A, B, C have a FK to any of the other two tables (and only in that cycle).
    /// When you preque table A, you will automatically also queque table B. And inserting the first row will also require the first row of C.
    /// When C is processed, then checks will be done that the row in B was processed, and then A - in which case it will process all three.
    /// 
    /// Anyway, if no cyclical dependencies are detected - all these classes are not used.
    /// </summary>
    public class CyclicReferenceSyncPrequeueData
    {
        /// <summary>
        /// Every distinct table name starts flagged false. A null sequence throws in foreach, and a
        /// null name throws in ContainsKey.
        /// </summary>
        public CyclicReferenceSyncPrequeueData(IEnumerable<string> cyclicTableNames)
        {
            TablePrerequisites = new Dictionary<string, bool>();

            foreach (var tableName in cyclicTableNames)
            {
                // Duplicate names are skipped because Dictionary.Add throws on an existing key.
                // The default comparer is case-sensitive, so "A" and "a" remain separate entries.
                if (!this.TablePrerequisites.ContainsKey(tableName))
                {
                    this.TablePrerequisites.Add(tableName, false);
                }
            }
        }

        public Dictionary<string, bool> TablePrerequisites { get; private set; }

        /// <summary>
        /// Settable after construction, unlike the prerequisite map, whose setter is private.
        /// </summary>
        public SyncProcessItem SyncItem { get; set; }
    }
}
