/*
 * Looks up the datalink record for the local device once, when the object is constructed, and
 * turns it into a central database connection string that later calls get back unchanged.
 */
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Common;

namespace PantheonApi.Managers.Pantheon
{
    public class DataLinkConfigManager : IDataLinkConfigManager
    {
        public string CentralDbConnectionString { get; private set; }

        public DataLinkConfigManager(AppConfig config, ISyncConfigurationManager syncConfigurationManager)
        {
            // Reading .Result blocks the constructor until the lookup completes, so any lookup
            // failure is thrown from construction.
            var datalink = syncConfigurationManager.GetDatalink(config.LocalDeviceId).Result;

            this.CentralDbConnectionString = ConnectionStringHelper.GenerateConnectionString(datalink.DatabaseServer, datalink.DatabaseName,
                       datalink.DatabaseUserName, datalink.DatabaseUserPassword, ApplicationType.SAL_CLIENT, false, 120);
        }

        /// <summary>
        /// Returns the string built in the constructor and does no new lookup.
        /// </summary>
        public string GetCentralDbConnectionString()
        {
            return CentralDbConnectionString;
        }
    }
}
