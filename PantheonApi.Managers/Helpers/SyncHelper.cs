/*
 * Provides static helpers for the sync code: JSON serialization, splitting comma lists, and
 * logging either through a parameterized INSERT into tPA_SyncTransferLog or through NLog. The SQL
 * Log overload reads its connection string from a static AppConfig that only the SyncHelper
 * constructor sets. An instance must therefore exist before that overload is called, and the most
 * recently constructed instance supplies the configuration for every caller. If the insert fails,
 * the exception details go to a daily text file instead.
 */
using NLog;
using PantheonApi.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Data.DbModels.Pantheon;

namespace PantheonApi.Managers.Helpers
{
    public class SyncHelper
    {
        #region Constants

        public const string TABLE_NAME_TPA_SYNC_TRANSFER_LOG = "tPA_SyncTransferLog";
        public const string TABLE_NAME_TPA_CERTIFICATES = "tPA_Certificates";
        public const string TABLE_NAME_TPA_USER_GROUP_PROFILE = "tPA_UserGroupProfile";
        public const string TABLE_NAME_THE_SET_SUBJ_TYPE_PRICE_ITEM = "tHE_SetSubjTypePriceItem";
        public const string TABLE_NAME_THE_SET_SUBJ_TYPE_PRICE_CATEG = "tHE_SetSubjTypePriceCateg";

        public const string TABLE_NAME_THE_MOVE_FISCAL_PRINTS = "tHE_MoveFiscalPrints";

        public const string AC_TABLE_NAME = "acTableName";
        public const string COLUMN_NAME_AD_TIME = "adTime";
        public const string COLUMN_NAME_AD_TIME_INS = "adTimeIns";
        public const string COLUMN_NAME_AN_Q_ID = "anQId";
        public const string TR_MAP_KEY_ID = "trmap_KeyId";
        public const string AN_LOCAL_AN_Q_ID = "anLocalAnQId";
        public const string AN_CENTRAL_AN_Q_ID = "anCentralAnQId";

        //queries
        public const string QUERY_INSERT_TPA_SYNC_TABLE_STATUS = @"
                    IF NOT EXISTS
                    (
                      select anDeviceId from tPA_SyncTableStatus where anDeviceId = @databaseID
                    )
                    BEGIN
                         INSERT into tPA_SyncTableStatus 
                         SELECT @databaseID, anTableId, abIsSyncEnabled, acTransferDirection, adLastSuccessfulTransferTime 
                         FROM tPA_SyncTableStatus 
                         WHERE anDeviceId = 0
                    END";
        #endregion

        /// <summary>
        /// Static and shared by all instances and calls; it stays null until a constructor runs.
        /// </summary>
        private static AppConfig _config;

        public SyncHelper(AppConfig appConfig)
        {
            _config = appConfig;
        }

        /// <summary>
        /// A null input gives null rather than serialized text; any other object goes through
        /// JavaScriptSerializer.
        /// </summary>
        public static string SerializeToJSON(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            return new JavaScriptSerializer().Serialize(obj);
        }

        /// <summary>
        /// Splits on commas and drops empty pieces without trimming, so "a,,b," gives ["a","b"] and
        /// "a, b" gives ["a"," b"]; a null value throws.
        /// </summary>
        public static List<string> ConvertStringWithCommaToList( string value)
        {
            return value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public static void Log(object logLevel, string message, string table, string clientId = null, string exception = null, string data = null)
        {
            // An explicit clientId wins; otherwise the localDeviceId app setting is used.
            string deviceID = clientId ?? ConfigurationManager.AppSettings["localDeviceId"];

            if (!String.IsNullOrEmpty(message))
            {
                // Single quotes are stripped from the message, exception and data text before they
                // are stored.
                message = message.Replace("'", string.Empty);
            }

            if (!String.IsNullOrEmpty(exception))
            {
                exception = exception.Replace("'", string.Empty);
            }

            if (!String.IsNullOrEmpty(data))
            {
                data = data.Replace("'", string.Empty);
            }

            string logType = logLevel.ToString();

            // adCreated comes from the database's getdate() rather than from this process's clock.
            string query = "INSERT INTO tPA_SyncTransferLog (acTableName, acMessage, acException, acType, acData, adCreated, acClientId) VALUES (@tableName, @message, @exception, @type, @data, getdate(), @clientId)";
            bool isException = false;
            string ex_message = string.Empty;
            string ex_stackTrace = string.Empty;
            string ex_exception = string.Empty;

            using (SqlConnection sqlConnection = new SqlConnection(_config.ConnectionString))
            {
                try
                {
                    sqlConnection.Open();
                    SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
                    // Each value gets a trailing space appended, which also turns a null argument
                    // into a single space, so no parameter is ever given a null value.
                    sqlCommand.Parameters.AddWithValue("@tableName", table + " ");
                    sqlCommand.Parameters.AddWithValue("@message", message + " ");
                    sqlCommand.Parameters.AddWithValue("@exception", exception + " ");
                    sqlCommand.Parameters.AddWithValue("@type", logType + " ");
                    sqlCommand.Parameters.AddWithValue("@data", data + " ");
                    sqlCommand.Parameters.AddWithValue("@clientId", deviceID + " ");
                    // ExecuteReader runs the INSERT; the using block closes the connection
                    // afterwards whether or not it succeeded.
                    sqlCommand.ExecuteReader();
                }
                catch (Exception ex)
                {
                    // The details are copied out so that the file fallback can run after the
                    // connection has been disposed.
                    ex_exception = ex.ToString();
                    ex_message = ex.Message.ToString();
                    ex_stackTrace = ex.StackTrace.ToString();
                    isException = true;
                }
            }

            if (isException == true)
            {
                // Any error while writing the file is swallowed, so the fallback path itself never
                // throws.
                try
                {
                    // The file name carries the current date in dd-MM-yyyy form, so all failures
                    // on one day are appended to the same file.
                    string logFilename = "PantheonLog-" + DateTime.Now.ToString("dd-MM-yyyy") + ".txt";
                    string logFilePath = Path.Combine(@"C:\temp\logs\", logFilename);

                    if (!File.Exists(logFilePath))
                    {
                        File.Create(logFilePath).Dispose();
                    }

                    using (StreamWriter streamWriter = File.AppendText(logFilePath))
                    {
                        streamWriter.WriteLine("===================== Error Logging ================");
                        streamWriter.WriteLine("===================== Start ============= " + DateTime.Now.ToString());
                        streamWriter.WriteLine("Exception: " + ex_exception);
                        streamWriter.WriteLine("Error Message: " + ex_message);
                        streamWriter.WriteLine("Stack Trace: " + ex_stackTrace);
                        streamWriter.WriteLine("===================== End =============== " + DateTime.Now.ToString());
                        streamWriter.WriteLine(" ");
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Shared NLog logger named after this class, used by AddLog and by the TransferResult
        /// overload of Log.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sends one event through NLog with tableName, exception, data and clientId attached as
        /// event properties for layouts to use; unlike the SQL Log, nothing is stripped, padded or
        /// defaulted.
        /// </summary>
        public static void AddLog(NLog.LogLevel logLevel, string message, string tableName, string clientId = null, string exception = null, string data = null)
        {
            var theEvent = new NLog.LogEventInfo(logLevel,"", message);
            theEvent.Properties["tableName"] = tableName;
            theEvent.Properties["exception"] = exception;
            theEvent.Properties["data"] = data;
            theEvent.Properties["clientId"] = clientId;

            logger.Log(theEvent);           
        }

     

       /// <summary>
       /// Writes one Warn event for each warning in every list of TransferWarnings, and returns at
       /// once when there are none; every event carries the tableName argument, whichever key the
       /// warning was listed under.
       /// </summary>
       public static void Log(TransferResult transferResult, string tableName, string clientId)
        {
            if (!transferResult.TransferWarnings.Any())
            {
                return;
            }

            foreach (var table in transferResult.TransferWarnings.Keys)
            {
                foreach (var warning in transferResult.TransferWarnings[table])
                {
                    // The message text is the LogType name followed directly by Message, with no
                    // separator between them.
                    var theEvent = new NLog.LogEventInfo(NLog.LogLevel.Warn, "", warning.LogType.ToString() + warning.Message);
                    theEvent.Properties["tableName"] = tableName;
                    theEvent.Properties["exception"] = warning.Exception;
                    theEvent.Properties["data"] = warning.Data;
                    theEvent.Properties["clientId"] = clientId;

                    logger.Log(theEvent);
                }
            }
        }
    }
}
