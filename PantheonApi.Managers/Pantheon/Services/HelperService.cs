/*
 * Holds stateless helpers for the sync services: the empty identity map table that DataMapService
 * fills, the check for tables excluded from syncing, and a table layout that records a primary
 * key's old and new values side by side.
 */
using System.Data;
using PantheonApi.Contracts.DataContracts;

namespace PantheonApi.Managers.Pantheon.Services
{
    public class HelperService : PantheonApi.Managers.Pantheon.Interfaces.IHelperService
    {
        public HelperService()
        {

        }
        /// <summary>
        /// The column names and int types match what DataMapService.GetMappedData writes into each
        /// map row.
        /// </summary>
        public DataTable CreateIdentityMapTable()
        {
            var identityMapTable = new DataTable
            {
                Columns = {
                    new DataColumn("acTableName", typeof(string)),
                    new DataColumn("anLocalAnQId", typeof(int)),
                    new DataColumn("anCentralAnQId", typeof(int))
                }
            };

            return identityMapTable;

        }
        public bool SkipTables(string tableName)
        {
            var skipFlag = false;
            // An exact, case-sensitive match against four names; any other name, null included,
            // gives false.
            if (tableName == "tPA_SyncTransferLog" || tableName == "tPA_Certificates" || tableName == "tHE_SetSubjTypePriceItem" || tableName == "tHE_SetSubjTypePriceCateg")
            {
                skipFlag = true;
            }

            return skipFlag;
        }
        /// <summary>
        /// For a key with string column A of length 20 and int column B, the columns are A, B,
        /// A_new, B_new, with MaxLength 20 on both A columns.
        /// </summary>
        public DataTable GeneratePrimaryKeyChangesDataTableSchema(PrimaryKeyDefinitionData primaryKeyDefinition)
        {
            DataTable dataTable = new DataTable();

            // Add columns to the DataTable
            foreach (var primaryKeyColumn in primaryKeyDefinition.Definition.Values)
            {
                if (primaryKeyColumn.Type == typeof(string))
                {
                    dataTable.Columns.Add(new DataColumn(primaryKeyColumn.ColumnName, primaryKeyColumn.Type)
                    {
                        MaxLength = primaryKeyColumn.Length
                    });
                }
                else
                {
                    dataTable.Columns.Add(new DataColumn(primaryKeyColumn.ColumnName, primaryKeyColumn.Type));
                }

            }

            foreach (var primaryKeyColumn in primaryKeyDefinition.Definition.Values)
            {
                if (primaryKeyColumn.Type == typeof(string))
                {
                    dataTable.Columns.Add(new DataColumn(primaryKeyColumn.ColumnName + "_new", primaryKeyColumn.Type)
                    {
                        MaxLength = primaryKeyColumn.Length
                    });
                }
                else
                {
                    dataTable.Columns.Add(new DataColumn(primaryKeyColumn.ColumnName + "_new", primaryKeyColumn.Type));
                }
            }
            return dataTable;
        }
        /// <summary>
        /// Fills one row of a table built by GeneratePrimaryKeyChangesDataTableSchema. The columns
        /// come from the new key's definition and the old values are read under the same names, so
        /// both keys need that definition. The row is returned but not added to any table.
        /// </summary>
        public DataRow PopulatePrimaryKeyChangesDataRow(PrimaryKeyData newPrimaryKeyValues, PrimaryKeyData oldPrimaryKeyValues, DataRow destinationRow)
        {

            foreach (var primaryKeyColumn in newPrimaryKeyValues.Definition.Values)
            {
                destinationRow[primaryKeyColumn.ColumnName + "_new"] = newPrimaryKeyValues.Values[primaryKeyColumn.ColumnName];
                destinationRow[primaryKeyColumn.ColumnName] = oldPrimaryKeyValues.Values[primaryKeyColumn.ColumnName];
            }
            return destinationRow;
        }
    }
}
