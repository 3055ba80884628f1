using PantheonApi.Contracts.DataContracts;
using PantheonSync.Common.Enumerations;
using System;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon.Interfaces
{
    /// <summary>
    /// Takes the same parameters as IRegularTableChangesService.SyncRegularTableChanges plus
    /// selectQueryData and syncKeyAfterIssue, so keep shared parameters in step. transferColumns is
    /// a single string although documented as names. The signature puts primaryKeyDefinition before
    /// transferColumns, unlike the documented order. dateCompareColumnName and orderColumnName are
    /// adjacent strings, so swapping them still compiles.
    /// </summary>
    public interface IMappedTableChangesService
    {
        /// <summary>
        /// Synchronizes the mapped table changes from one database to the other. Supports only one select column, narrows specific rows downs the values from the specified select query! It is recommended to use custom column sync if possible.
        /// </summary>
        /// <param name="cycleId">Id of the sync cycle during which we sync the table</param>
        /// <param name="from">The oldest version we sync</param>
        /// <param name="to">The newesr version (closest to most recent) we sync</param>
        /// <param name="tableName">The name of the table that we sync</param>
        /// <param name="transferColumns">The names of the columns we transfer</param>
        /// <param name="primaryKeyDefinition">Table primary key definition</param>
        /// <param name="dateCompareColumnName">The table column name of the datetimeoffset column that is compared with from and to datetimeoffsets</param>
        /// <param name="orderColumnName">The name of the column to sort by</param>
        /// <param name="disableIntegrityTriggers">true if the primary key should be changed even if it would be invalid due to integrity rules, or false if the primary key will prevent updating if it would invalidate integrity rules</param>
        /// <param name="syncDirection">Sync direction</param>
        /// <param name="selectQueryData">The select query that transfers specific values of a certain byte data type column, not all columns (custom column sync)</param>
        /// <param name="syncKeyAfterIssue">True if primary key values should be synchronized after issue, false otherwise</param>
        /// <returns>The transfer results of regular table synchronization</returns>
        Task<TransferResult> SyncMappedTableChangesWithSelectQuery(string cycleId, DateTimeOffset from, DateTimeOffset to, string tableName,
            PrimaryKeyDefinitionData primaryKeyDefinition, string transferColumns, string dateCompareColumnName, string orderColumnName,
            bool disableIntegrityTriggers, SyncDirection syncDirection, SelectQueryData selectQueryData, bool syncKeyAfterIssue);
    }
}
