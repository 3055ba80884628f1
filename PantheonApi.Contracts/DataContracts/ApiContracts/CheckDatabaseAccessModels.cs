/*
 * Request and response for a database access check: the request names a server, catalog and login,
 * and the response reports separately whether the database exists and whether login succeeded.
 */
namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class CheckDatabaseAccessRequest
    {
        public string ServerName { get; set; }
        public string InitialCatalog { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
    public class CheckDatabaseAccessResponse
    {
        public bool DatabaseExists { get; set; }
        public bool LoginSuccess { get; set; }
        public string Message { get; set; }
    }
}
