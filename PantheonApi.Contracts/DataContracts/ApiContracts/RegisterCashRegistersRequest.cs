/*
 * Registration request naming a server, database and DocType, plus service and database version
 * strings and an ApiConnInfo string.
 */
namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class RegisterCashRegistersRequest
    {
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string DocType { get; set; }
        public string WinServiceVersion { get; set; }
        public string DatabaseVersion { get; set; }
        public string ApiConnInfo { get; set; }

    }
}
