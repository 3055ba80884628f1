/*
 * Result carrying only an IsOk flag and a Message string.
 */
namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class SyncCycleResponse
    {

        public string Message { get; set; }
        public bool IsOk { get; set; }  
    }
}
