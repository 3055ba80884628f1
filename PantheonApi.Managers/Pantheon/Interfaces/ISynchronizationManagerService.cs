/*
 * Declares the entry point that syncs one cycle over a time window and a table configuration, and
 * returns overall success.
 */
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonSync.Common.Enumerations;
using System;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon.Interfaces
{
	public interface ISynchronizationManagerService
	{
		Task<bool> SyncChanges(string cycleId, DateTimeOffset from, DateTimeOffset to, TablesSyncConfiguration tablesConfiguration);
	}
}
