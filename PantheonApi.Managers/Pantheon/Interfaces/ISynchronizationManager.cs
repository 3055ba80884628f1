/*
 * Declares the service-facing entry points: running a synchronization, registering a cashier, and
 * checking and reporting the service version.
 */
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon.Interfaces
{
    public interface ISynchronizationManager
    {
        Task UpdateVersionInfo(string winServiceVersion);

        Task Synchronize();

        Task<string> RegisterCashier(string winServiceVersion);

        Task<bool> CheckVersion(string serviceAssemblyVersion);
    }
}
