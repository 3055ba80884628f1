/*
 * Creates identity map and primary key change table schemas, fills a change row with new and old
 * key values, and checks whether a table is skipped.
 */
using System.Data;
using PantheonApi.Contracts.DataContracts;

namespace PantheonApi.Managers.Pantheon.Interfaces
{
    public interface IHelperService
    {
        DataTable CreateIdentityMapTable();
        bool SkipTables(string tableName);
        DataTable GeneratePrimaryKeyChangesDataTableSchema(PrimaryKeyDefinitionData primaryKeyDefinition);
        DataRow PopulatePrimaryKeyChangesDataRow(PrimaryKeyData newPrimaryKeyValues, PrimaryKeyData oldPrimaryKeyValues, DataRow destinationRow);
    }
}
