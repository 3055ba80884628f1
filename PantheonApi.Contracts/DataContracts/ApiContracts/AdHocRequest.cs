/*
 * Request body holding one acDocType string, the single argument GetAdHocData takes.
 */
namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class AdHocRequest
    {
        public string acDocType { get; set; }
    }
}
