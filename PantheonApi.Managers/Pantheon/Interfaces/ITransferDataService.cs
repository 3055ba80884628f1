/*
 * Declares three asynchronous transfer operations, each returning a TransferResult: updating
 * cyclic reference columns, copying regular tables, and copying mapped tables.
 */
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Managers.Pantheon.Models;
using PantheonSync.Common.Enumerations;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon.Interfaces
{
    public interface ITransferDataService
    {
        Task<TransferResult> UpdateSourceToDestinationCyclicColumns(SourceTransfer sourceTransfer, ReferenceType referenceType);
        Task<TransferResult> TransferRegularSourceToDestination(SourceTransfer sourceTransfer);
        /// <summary>
        /// loadCentral picks the direction; SynchronizationManagerService passes true when central
        /// is the side being read.
        /// </summary>
        Task<TransferResult> TransferMappedSourceToDestinationWithSelectQuery(SourceTransfer sourceTransfer, PrimaryKeyChange primaryKeyChange, bool loadCentral, SelectQueryData selectQueryData);
    }
}
