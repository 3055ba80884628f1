using System.Data.SqlClient;

namespace PantheonApi.Common
{
    public static class ConnectionStringHelper
    {
        public static string GenerateConnectionString(string server, string database, string userName, string password, ApplicationType applicationType, bool integratedSecurity, int connectTimeout)
        {
            return new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = database,
                UserID = userName,
                Password = password,
                ApplicationName = applicationType.ToString(),
                IntegratedSecurity = integratedSecurity,
                ConnectTimeout = connectTimeout
            }.ConnectionString;
        }
    }
}
