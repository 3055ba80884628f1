/*
 * Synchronously manages sync connections, connected devices and per-table sync parameters.
 * Connections are found by username, and devices and parameters by int id. Add and update members
 * report their outcome through a returned string, and sync cycle statuses are listed per device.
 */
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using System.Collections.Generic;

namespace PantheonApi.Data.Repositories.PantheonRepositories.Interfaces
{
    public interface IPantheonSyncManagerRepository
    {
        List<GetUserConnectionString> GetConnections();
        GetUserConnectionString GetConnection(string username);
        string AddConnection(GetUserConnectionString connection);
        string UpdateConnection(GetUserConnectionString connection);
        List<tPA_SyncServer> GetConnectedDevices();
        List<tPA_SyncTableStatus> GetSyncParameters();
        tPA_SyncServer GetConnectedDevice(int deviceId);
        tPA_SyncTableStatus GetSyncParameter(int anId);
        string UpdateConnectedDevice(tPA_SyncServer device);
        /// <summary>
        /// Unlike the other device members, this one takes a docType along with the device id.
        /// </summary>
        void DisconnectConnectedDevice(int deviceId, string docType);
        string UpdateSyncParameter(tPA_SyncTableStatus parameter);
        IEnumerable<tPA_SyncCycle> GetSyncStatuses(int deviceId);
    }
}
