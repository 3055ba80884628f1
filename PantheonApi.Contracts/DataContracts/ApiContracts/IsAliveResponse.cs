/*
 * Liveness reply: an IsAlive flag plus a Message string.
 */
namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class IsAliveResponse
    {
        public bool IsAlive { get; set; }
        public string Message { get; set; }
    }
}
