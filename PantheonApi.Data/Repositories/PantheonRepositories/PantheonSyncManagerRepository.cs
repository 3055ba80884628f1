using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    public class PantheonSyncManagerRepository : IPantheonSyncManagerRepository
    {
        private const string _SELECT_CONNECTIONS_QUERY = @"
            SELECT acUserName AS Username, acDataLink AS DataLink FROM dbo.tPA_SyncUsers";

        private const string _INSERT_CONNECTION_QUERY = @"
            INSERT INTO dbo.tPA_SyncUsers (acUserName, acPasswordSalt, acPasswordKey, acDataLink)
            VALUES (@userName, @passwordSalt, @passwordKey, @dataLink)";

        private const string _UPDATE_CONNECTION_QUERY = @"
            UPDATE dbo.tPA_SyncUsers SET acDataLink = @dataLink,
                acPasswordSalt = ISNULL(@passwordSalt, acPasswordSalt), acPasswordKey = ISNULL(@passwordKey, acPasswordKey)
            WHERE acUserName = @userName";

        private const string _SELECT_DEVICES_QUERY = @"
            SELECT anQId, acDatabaseName, acDocType FROM dbo.tPA_SyncServer";

        private const string _UPDATE_DEVICE_QUERY = @"
            UPDATE dbo.tPA_SyncServer SET acDatabaseName = @databaseName, acDocType = @docType WHERE anQId = @deviceId";

        private const string _DISCONNECT_DEVICE_QUERY = @"
            DELETE FROM dbo.tPA_SyncServerSchedule WHERE acDocType = @docType;
            DELETE FROM dbo.tPA_SyncServer WHERE anQId = @deviceId;";

        private const string _SELECT_SYNC_PARAMETERS_QUERY = @"
            SELECT s.anId, s.anDeviceId, s.anTableId, s.abIsSyncEnabled, s.acTransferDirection, t.acTableName AS TableName
            FROM dbo.tPA_SyncTableStatus s
            JOIN dbo.tPA_SyncTable t ON t.anId = s.anTableId";

        private const string _UPDATE_SYNC_PARAMETER_QUERY = @"
            UPDATE dbo.tPA_SyncTableStatus SET abIsSyncEnabled = @isSyncEnabled, acTransferDirection = @transferDirection
            WHERE anId = @id";

        private const string _SELECT_SYNC_STATUSES_QUERY = @"
            SELECT acId, anDeviceId, adStarted, adEnded, adFromParameter, adToParameter, acStatus, acData
            FROM dbo.tPA_SyncCycle WHERE anDeviceId = @deviceId";

        public PantheonSyncManagerRepository() { }

        #region API connections
        public List<GetUserConnectionString> GetConnections()
        {
            return Query<GetUserConnectionString>(_SELECT_CONNECTIONS_QUERY).Select(FromDataLink).ToList();
        }

        public GetUserConnectionString GetConnection(string username)
        {
            return Query<GetUserConnectionString>(_SELECT_CONNECTIONS_QUERY + " WHERE acUserName = @username", new { username })
                .Select(FromDataLink).FirstOrDefault();
        }

        public string AddConnection(GetUserConnectionString connection)
        {
            return Execute(_INSERT_CONNECTION_QUERY, ConnectionParameters(connection));
        }

        public string UpdateConnection(GetUserConnectionString connection)
        {
            if (connection.Password == null)
                connection.Password = GetConnection(connection.Username)?.Password;

            return Execute(_UPDATE_CONNECTION_QUERY, ConnectionParameters(connection));
        }
        #endregion

        #region Connected devices
        public List<tPA_SyncServer> GetConnectedDevices()
        {
            return Query<tPA_SyncServer>(_SELECT_DEVICES_QUERY).ToList();
        }

        public tPA_SyncServer GetConnectedDevice(int deviceId)
        {
            return Query<tPA_SyncServer>(_SELECT_DEVICES_QUERY + " WHERE anQId = @deviceId", new { deviceId }).FirstOrDefault();
        }

        public string UpdateConnectedDevice(tPA_SyncServer device)
        {
            return Execute(_UPDATE_DEVICE_QUERY, new { databaseName = device.acDatabaseName, docType = device.acDocType, deviceId = device.anQId });
        }

        public void DisconnectConnectedDevice(int deviceId, string docType)
        {
            using (var conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();
                conn.Execute(_DISCONNECT_DEVICE_QUERY, new { deviceId, docType });
            }
        }
        #endregion

        #region Sync parameters and cycles
        public List<tPA_SyncTableStatus> GetSyncParameters()
        {
            return Query<tPA_SyncTableStatus>(_SELECT_SYNC_PARAMETERS_QUERY).ToList();
        }

        public tPA_SyncTableStatus GetSyncParameter(int anId)
        {
            return Query<tPA_SyncTableStatus>(_SELECT_SYNC_PARAMETERS_QUERY + " WHERE s.anId = @anId", new { anId }).FirstOrDefault();
        }

        public string UpdateSyncParameter(tPA_SyncTableStatus parameter)
        {
            return Execute(_UPDATE_SYNC_PARAMETER_QUERY, new { isSyncEnabled = parameter.abIsSyncEnabled, transferDirection = parameter.acTransferDirection, id = parameter.anId });
        }

        public IEnumerable<tPA_SyncCycle> GetSyncStatuses(int deviceId)
        {
            return Query<tPA_SyncCycle>(_SELECT_SYNC_STATUSES_QUERY, new { deviceId });
        }
        #endregion

        #region "helper methods"
        private string GetConnectionString()
        {
            return System.Configuration.ConfigurationManager.ConnectionStrings[" telbevia - CentralDBConnection"].ConnectionString;
        }

        private List<T> Query<T>(string query, object parameters = null)
        {
            using (var conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();
                return conn.Query<T>(query, parameters).ToList();
            }
        }

        private string Execute(string query, object parameters)
        {
            using (var conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();
                try
                {
                    conn.Execute(query, parameters);
                }
                catch (SqlException e)
                {
                    return e.Message;
                }
            }
            return string.Empty;
        }

        // The API user's DataLink is the plain connection string of its Pantheon database.
        private static GetUserConnectionString FromDataLink(GetUserConnectionString connection)
        {
            var builder = new SqlConnectionStringBuilder(connection.DataLink);
            connection.DataSource = builder.DataSource;
            connection.InitialCatalog = builder.InitialCatalog;
            connection.PersistSecurityInfo = builder.PersistSecurityInfo;
            connection.UserId = builder.UserID;
            connection.Password = builder.Password;
            return connection;
        }

        private static object ConnectionParameters(GetUserConnectionString connection)
        {
            var builder = new SqlConnectionStringBuilder();
            builder["Data Source"] = connection.DataSource;
            builder["Initial Catalog"] = connection.InitialCatalog;
            builder["Persist Security Info"] = connection.PersistSecurityInfo;
            builder["User ID"] = connection.UserId;
            builder["Password"] = connection.Password;
            var dataLink = builder.ConnectionString;
            return new { userName = connection.Username, passwordSalt = connection.PasswordSalt, passwordKey = connection.PasswordKey, dataLink };
        }
        #endregion
    }
}
