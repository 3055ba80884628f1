using PantheonApi.Contracts.DataContracts;
using PantheonSync.Common.Enumerations;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon.Interfaces
{
    /// <summary>
    /// Unlike the regular and mapped table services, this takes no cycleId, no from/to bounds and
    /// no sync direction. Callers therefore cannot narrow a call by cycle, version range or
    /// direction.
    /// </summary>
    public interface IReferenceUpdatesService
    {
        /// <summary>
        /// Synchronizes the reference updates (ORDINALNICA only) while making sure that edits happen one foreign key at a time
        /// </summary>
        /// <param name="tableName">The name of the table that we sync</param>
        /// <param name="transferColumns">The names of the columns we transfer (rr and cyclic reference columns)</param>
        /// <param name="primaryKeyDefinition">Table primary key definition</param>
        /// <param name="referenceType">Type of the reference</param>
        /// <param name="disableIntegrityTriggers">true if the primary key should be changed even if it would be invalid due to integrity rules, or false if the primary key will prevent updating if it would invalidate integrity rules</param>
        /// <returns>The transfer results of reference synchronization</returns>
        Task<TransferResult> SyncReferenceUpdates(string tableName, string transferColumns, PrimaryKeyDefinitionData primaryKeyDefinition,
            ReferenceType referenceType, bool disableIntegrityTriggers);
    }
}
