/*
 * Writes sync log rows into the tPA_SyncTransferLog table of a SQL Server database whose
 * connection details and device id come from appSettings. The constructor stores the connection
 * string and device id in static fields, so every instance shares them and each new instance
 * overwrites them. AddLog then opens a fresh connection per call and inserts one row, stamped by
 * the server's getdate().
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using PantheonApi.Common;

namespace PantheonApi.Managers
{
    public class EventLogger
    {
        private static string _connectionString = "";
        private static string _deviceId = "";

        public EventLogger()
        {
            var server = ConfigurationManager.AppSettings["localDatabaseServer"];
            var initialCatalog = ConfigurationManager.AppSettings["localDatabaseInitialCatalog"];
            var userId = ConfigurationManager.AppSettings["localDatabaseUsername"];
            var password = ConfigurationManager.AppSettings["localDatabasePassword"];
            _deviceId = ConfigurationManager.AppSettings["localDeviceId"];

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = initialCatalog,
                UserID = userId,
                Password = password
            };
            _connectionString = builder.ConnectionString;
        }

        public void AddLog(string logLevel, string table, string message, string acData = "", string exception = "")
        {
            string sqlcommand = @"
                INSERT INTO tPA_SyncTransferLog 
                    (acTableName, acMessage, acException, acType, acData, adCreated, acClientId) 
                VALUES 
                    (@tableName, @message, @exception, @type, @data, getdate(), @clientId)";
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                try
                {
                    conn.Open();
                    SqlCommand command = new SqlCommand(sqlcommand, conn);
                    // Each value gets a trailing space appended, and string concatenation treats
                    // null as empty, so a null argument is stored as a single space, never as
                    // NULL.
                    command.Parameters.AddWithValue("@tableName", table + " ");
                    command.Parameters.AddWithValue("@message", message + " ");
                    command.Parameters.AddWithValue("@exception", exception + " ");
                    command.Parameters.AddWithValue("@type", logLevel + " ");
                    command.Parameters.AddWithValue("@data", acData + " ");
                    command.Parameters.AddWithValue("@clientId", _deviceId + " ");
                    SqlDataReader queryReader = command.ExecuteReader();
                }
                catch (Exception ex)
                {
                    // Any failure, whether opening the connection or running the insert, is
                    // rethrown as a plain Exception carrying only the original message, so the
                    // caller loses the original exception type and stack trace.
                    throw new Exception(string.Format("{0}, {1}", "Error while writing log to SQL server. ", ex.Message));
                }
            }
        }
    }
}
