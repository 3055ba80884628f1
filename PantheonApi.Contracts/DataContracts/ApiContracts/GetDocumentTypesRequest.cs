/*
 * Connection details with an InitialCatalog, the same four fields as CheckDatabaseAccessRequest.
 */
namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class GetDocumentTypesRequest
    {
        public string ServerName { get; set; }
        public string InitialCatalog { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
