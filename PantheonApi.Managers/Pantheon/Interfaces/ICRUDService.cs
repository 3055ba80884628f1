/*
 * Declares eight asynchronous write operations: insert, update, primary-key update and delete,
 * each for the source side and for the destination side. Every one of them takes the same three
 * arguments: the transfer settings, a TransferResult and the merged data.
 */
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Managers.Helpers;
using PantheonApi.Managers.Pantheon.Models;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon.Interfaces
{
	public interface ICRUDService
	{
		// Source changes
		Task InsertSourceData(SourceTransfer sourceTransfer, TransferResult transferResult, MergeResult mergedData);
		Task UpdateSourceData(SourceTransfer sourceTransfer, TransferResult transferResult, MergeResult mergedData);
		/// <summary>
		/// Primary-key updates are declared apart from ordinary updates on each side, so a caller
		/// can apply key changes as a separate step.
		/// </summary>
		Task UpdateSourcePrimaryKeyData(SourceTransfer sourceTransfer, TransferResult transferResult, MergeResult mergedData);
		Task DeleteSourceData(SourceTransfer sourceTransfer, TransferResult transferResult, MergeResult mergedData);

		// Destination changes
		Task InsertDestinationData(SourceTransfer sourceTransfer, TransferResult transferResult, MergeResult mergedData);
		Task UpdateDestinationData(SourceTransfer sourceTransfer, TransferResult transferResult, MergeResult mergedData);
		Task UpdateDestinationPrimaryKeyData(SourceTransfer sourceTransfer, TransferResult transferResult, MergeResult mergedData);
		Task DeleteDestinationData(SourceTransfer sourceTransfer, TransferResult transferResult, MergeResult mergedData);
	}
}
