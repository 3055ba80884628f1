/*
 * Plain record of one cash register: its acDocType, device ID, host and database names, active
 * flag, and database and service version strings.
 */
namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
	public class CashRegister
    {
        public string acDocType { get; set; }
        public string deviceID { get; set; }
        public string hostname { get; set; }
        public string databaseName { get; set; }
        public bool active { get; set; }
        public string databaseVersion { get; set; }
        public string winServiceVersion { get; set; }
    }
}
