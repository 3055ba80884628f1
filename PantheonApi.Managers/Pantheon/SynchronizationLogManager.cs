/*
 * Writes synchronization transfer log entries through a repository created from a connection
 * string. One overload stores a single entry from explicit values. The other flattens a transfer
 * result's grouped warnings into a list and writes them in one batch call. Both store the log type
 * as its enum name and stamp local time.
 */
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories;
using PantheonApi.Contracts.DataContracts;
using PantheonSync.Common.Enumerations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PantheonApi.Contracts.DataContracts.Pantheon;

namespace PantheonApi.Managers.Pantheon
{
    public class SynchronizationLogManager
    {
        #region Data members

        /// <summary>
        /// Created once in the constructor and shared by both overloads.
        /// </summary>
        private TransferLogRepository _transferLogRepository;

        #endregion

        #region Constructor
        
        public SynchronizationLogManager(string connectionString)
        {
            _transferLogRepository = new TransferLogRepository(connectionString);
        }

        #endregion

        #region Public methods

        public async Task InsertLog(TransferLogType logType, string clientId, string tableName, string message, string data, string exception)
        {
            var logToInsert = new tPA_SyncTransferLog
            {
                acClientId = clientId,
                acData = data,
                acException = exception,
                acMessage = message,
                acTableName = tableName,
                acType = logType.ToString(),
                adCreated = DateTime.Now
            };

            await _transferLogRepository.InsertTransferLog(logToInsert);
        }

        public async Task InsertLog(TransferResult transferResult, string tableName, string clientId)
        {
            // With no warnings the method returns without touching the repository.
            if (!transferResult.TransferWarnings.Any()) return;

            var logsToInsert = new List<tPA_SyncTransferLog>();
            // Each key groups several warnings, and every warning becomes its own row; keys with 3
            // and 1 warnings give four rows. The key itself is not stored.
            foreach (var field in transferResult.TransferWarnings.Keys)
            {
                foreach(var logData in transferResult.TransferWarnings[field])
                {
                    // The timestamp is read per entry, so rows in one batch can differ slightly.
                    logsToInsert.Add(new tPA_SyncTransferLog
                    {
                        acClientId = clientId,
                        acData = logData.Data,
                        acException = logData.Exception,
                        acMessage = logData.Message,
                        acTableName = tableName,
                        acType = logData.LogType.ToString(),
                        adCreated = DateTime.Now
                    });
                }
            }

            await _transferLogRepository.InsertTransferLog(logsToInsert);
        }

        #endregion
    }
}
