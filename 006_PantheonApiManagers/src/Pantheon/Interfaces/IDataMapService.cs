using PantheonApi.Contracts.DataContracts.Pantheon;
using System;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon.Interfaces
{
    public interface IDataMapService
    {
        Task InitializeDataMap(DateTimeOffset from, DateTimeOffset to, TablesSyncConfiguration centralTablesSynchronizationConfiguration);
    }
}
