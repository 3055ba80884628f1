/*
 * Declares one parameterless asynchronous operation that returns no value.
 */
using System.Threading.Tasks;

namespace PantheonApi.Contracts.ServiceContracts
{
    public interface ILoggingService
    {
        Task LogSomething();
    }
}
