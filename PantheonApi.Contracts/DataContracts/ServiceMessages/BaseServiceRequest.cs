/*
 * Common request fields: an encrypted destination connection string and a system version string.
 */
namespace PantheonApi.Contracts.DataContracts.ServiceMessages
{
    public class BaseServiceRequest
    {
        public string EncryptedDestinationConnectionString { get; set; }
        public string SystemVersion { get; set; }
    }
}
