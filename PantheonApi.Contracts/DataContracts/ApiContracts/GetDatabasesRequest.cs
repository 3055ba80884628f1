/*
 * Server name and credentials without a catalog, unlike GetDocumentTypesRequest.
 */
namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class GetDatabasesRequest
    {
        public string ServerName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
