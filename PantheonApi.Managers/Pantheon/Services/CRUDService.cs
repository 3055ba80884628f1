/*
 * Applies the insert, update, primary-key update and delete sets of a MergeResult to either the
 * source or the destination repository of a SourceTransfer, one table per call. It adds the
 * affected row counts to the matching counters of a TransferResult. The source and destination
 * halves mirror each other and differ only in which repository and which MergeResult data they
 * use. Every method catches any exception, logs it through SyncHelper.Log with the table name and
 * the configured local device id, and returns normally. A failed step therefore leaves its counter
 * unchanged, and the caller sees no exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Managers.Helpers;
using PantheonApi.Managers.Pantheon.Interfaces;
using PantheonApi.Managers.Pantheon.Models;
using NLog;

namespace PantheonApi.Managers.Pantheon.Services
{
    public class CRUDService : ICRUDService
    {
        /// <summary>
        /// Supplies LocalDeviceId, used both as the client id in every log entry and as the device
        /// argument to the update repository calls.
        /// </summary>
        private readonly AppConfig _config;

        public CRUDService(AppConfig config)
        {
            _config = config;
        }

        #region Source

        public async Task InsertSourceData(SourceTransfer sourceTransfer, TransferResult transferResult, MergeResult mergedData)
        {
            try
            {
                // rowsAffected is whatever the repository reports for the whole DataTable; adding
                // with += lets several calls against one TransferResult accumulate totals.
                var rowsAffected = await sourceTransfer.SourceRepository.InsertAsync(sourceTransfer.TableName, mergedData.SourceInsertData, sourceTransfer.DisableIntegrityTriggers);
                transferResult.NumberOfSourceRowInserts += rowsAffected;
            }
            catch (Exception ex)
            {
                string message = $"Error inserting data into {sourceTransfer.TableName}";
                var clientId = _config.LocalDeviceId.ToString();
                // The log entry carries a generic message plus ex.Message; the exception is
                // swallowed, so a failed insert adds nothing to NumberOfSourceRowInserts.
                Managers.Helpers.SyncHelper.Log(LogLevel.Error, message, sourceTransfer.TableName, clientId, ex.Message);
            }
        }
        public async Task UpdateSourceData(SourceTransfer sourceTransfer, TransferResult transferResult, MergeResult mergedData)
        {
            try
            {
                // UpdateByAnqidAsync receives the local device id and the table's primary key
                // definition alongside the rows, plus the same DisableIntegrityTriggers flag as
                // the insert.
                var rowsAffected = await sourceTransfer.SourceRepository.UpdateByAnqidAsync(_config.LocalDeviceId, sourceTransfer.TableName, sourceTransfer.PrimaryKeyDefinition, mergedData.SourceUpdateData, sourceTransfer.DisableIntegrityTriggers);
                transferResult.NumberOfSourceRowUpdates += rowsAffected;
            }
            catch (Exception ex)
            {
                string message = $"Error updating data for {sourceTransfer.TableName}";
                var clientId = _config.LocalDeviceId.ToString();
                Managers.Helpers.SyncHelper.Log(LogLevel.Error, message, sourceTransfer.TableName, clientId, ex.Message);
            }
        }
        public async Task UpdateSourcePrimaryKeyData(SourceTransfer sourceTransfer, TransferResult transferResult, MergeResult mergedData)
        {
            try
            {
                // Unlike the other writes, this call gets no trigger flag but the window start
                // From, converted by LocalDateTime to the host's time zone; a From of 10:00 +00:00
                // on a host at +02:00 arrives as 12:00.
                var rowsAffected = await sourceTransfer.SourceRepository.UpdatePrimaryKeysAsync(_config.LocalDeviceId, sourceTransfer.TableName, sourceTransfer.PrimaryKeyDefinition, mergedData.SourcePkUpdateData, sourceTransfer.From.LocalDateTime);
                transferResult.NumberOfSourceRowPkUpdates += rowsAffected;
            }
            catch (Exception ex)
            {
                string message = $"Error updating PK for {sourceTransfer.TableName}";
                var clientId = _config.LocalDeviceId.ToString();
                Managers.Helpers.SyncHelper.Log(LogLevel.Error, message, sourceTransfer.TableName, clientId, ex.Message);
            }
        }

        public async Task DeleteSourceData(SourceTransfer sourceTransfer, TransferResult transferResult, MergeResult mergedData)
        {
            string errorMessage = string.Empty;
            try
            {
                // Builds one PrimaryKeyData per row of SourceDeleteData, holding only the columns
                // named in the primary key definition; other columns are ignored.
                var primaryKeyDataList = new List<PrimaryKeyData>();
                DataRowCollection rows = mergedData.SourceDeleteData.Rows;
                PrimaryKeyDefinitionData pkDef = sourceTransfer.PrimaryKeyDefinition;
                foreach (DataRow row in rows)
                {
                    var primaryKeyData = new PrimaryKeyData(sourceTransfer.PrimaryKeyDefinition.PrimaryKeyType);
                    primaryKeyData.SetDefinition(pkDef);
                    foreach (var col in mergedData.SourceDeleteData.Columns)
                    {
                        string columnName = ((DataColumn)col).ColumnName;
                        // Example: with a definition of columns A and B and a delete table with A,
                        // B and C, each PrimaryKeyData receives the values of A and B only, giving
                        // 2 values for 2 required columns.
                        if (pkDef.Definition.ContainsKey(columnName))
                        {
                            primaryKeyData.AddValue(columnName, row[columnName]);
                        }
                    }
                    primaryKeyDataList.Add(primaryKeyData);
                }
                // Only the first row is checked, since every row is built from the same column
                // set; with no rows First throws InvalidOperationException, which the catch below
                // logs as a delete error, and no delete is sent.
                var columns = primaryKeyDataList.First().Values.Count;
                var columnsRequired = pkDef.Definition.Count;
                // A mismatch means the delete table lacks a key column, e.g. only A for a
                // definition of A and B (1 against 2), so the delete is refused by throwing.
                if (columns != columnsRequired)
                {
                    errorMessage = string.Format("_transferSourceToDestination: Invalid number of primary key columns.");
                    throw new ArgumentException(errorMessage);
                }
                var rowsAffected = await sourceTransfer.SourceRepository.DeleteAsync(sourceTransfer.TableName, primaryKeyDataList);
                transferResult.NumberOfSourceRowDeletes += rowsAffected;
            }
            catch (Exception ex)
            {
                // The catch overwrites errorMessage, so the key-count text above reaches the log
                // only through ex.Message.
                errorMessage = $"Error deleting data from {sourceTransfer.TableName}";
                var clientId = _config.LocalDeviceId.ToString();
                Managers.Helpers.SyncHelper.Log(LogLevel.Error, errorMessage, sourceTransfer.TableName, clientId, ex.Message);
            }
        }

        #endregion

        #region Destination

        public async Task InsertDestinationData(SourceTransfer sourceTransfer, TransferResult transferResult, MergeResult mergedData)
        {
            try
            {
                // Mirrors InsertSourceData, writing DestinationInsertData into the destination
                // repository and counting into NumberOfDestinationRowInserts.
                var rowsAffected = await sourceTransfer.DestinationRepository.InsertAsync(sourceTransfer.TableName, mergedData.DestinationInsertData, sourceTransfer.DisableIntegrityTriggers);
                transferResult.NumberOfDestinationRowInserts += rowsAffected;
            }
            catch (Exception ex)
            {
                string message = $"Error inserting data into {sourceTransfer.TableName}";
                var clientId = _config.LocalDeviceId.ToString();
                Managers.Helpers.SyncHelper.Log(LogLevel.Error, message, sourceTransfer.TableName, clientId, ex.Message);
            }
        }
        public async Task UpdateDestinationData(SourceTransfer sourceTransfer, TransferResult transferResult, MergeResult mergedData)
        {
            try
            {
                // Same as UpdateSourceData but against the destination repository with
                // DestinationUpdateData; failures are logged and leave
                // NumberOfDestinationRowUpdates unchanged.
                var rowsAffected = await sourceTransfer.DestinationRepository.UpdateByAnqidAsync(_config.LocalDeviceId, sourceTransfer.TableName, sourceTransfer.PrimaryKeyDefinition, mergedData.DestinationUpdateData, sourceTransfer.DisableIntegrityTriggers);
                transferResult.NumberOfDestinationRowUpdates += rowsAffected;
            }
            catch (Exception ex)
            {
                string message = $"Error updating data for {sourceTransfer.TableName}";
                var clientId = _config.LocalDeviceId.ToString();
                Managers.Helpers.SyncHelper.Log(LogLevel.Error, message, sourceTransfer.TableName, clientId, ex.Message);
            }
        }
        public async Task UpdateDestinationPrimaryKeyData(SourceTransfer sourceTransfer, TransferResult transferResult, MergeResult mergedData)
        {
            try
            {
                // As in the source variant, From.LocalDateTime is passed instead of a trigger
                // flag.
                var rowsAffected = await sourceTransfer.DestinationRepository.UpdatePrimaryKeysAsync(_config.LocalDeviceId, sourceTransfer.TableName, sourceTransfer.PrimaryKeyDefinition, mergedData.DestinationPkUpdateData, sourceTransfer.From.LocalDateTime);
                transferResult.NumberOfDestinationRowPkUpdates += rowsAffected;
            }
            catch (Exception ex)
            {
                string message = $"Error updating PK for {sourceTransfer.TableName}";
                var clientId = _config.LocalDeviceId.ToString();
                Managers.Helpers.SyncHelper.Log(LogLevel.Error, message, sourceTransfer.TableName, clientId, ex.Message);
            }
        }

        public async Task DeleteDestinationData(SourceTransfer sourceTransfer, TransferResult transferResult, MergeResult mergedData)
        {
            string errorMessage = string.Empty;
            try
            {
                // Same key extraction as DeleteSourceData, reading DestinationDeleteData; the
                // first-row column check and the empty-table behaviour are identical.
                var primaryKeyDataList = new List<PrimaryKeyData>();
                DataRowCollection rows = mergedData.DestinationDeleteData.Rows;
                PrimaryKeyDefinitionData pkDef = sourceTransfer.PrimaryKeyDefinition;
                foreach (DataRow row in rows)
                {
                    var primaryKeyData = new PrimaryKeyData(sourceTransfer.PrimaryKeyDefinition.PrimaryKeyType);
                    primaryKeyData.SetDefinition(pkDef);
                    foreach (var col in mergedData.DestinationDeleteData.Columns)
                    {
                        string columnName = ((DataColumn)col).ColumnName;
                        if (pkDef.Definition.ContainsKey(columnName))
                        {
                            primaryKeyData.AddValue(columnName, row[columnName]);
                        }
                    }
                    primaryKeyDataList.Add(primaryKeyData);
                }
                var columns = primaryKeyDataList.First().Values.Count;
                var columnsRequired = pkDef.Definition.Count;
                if (columns != columnsRequired)
                {
                    errorMessage = string.Format("_transferSourceToDestination: Invalid number of primary key columns.");
                    throw new ArgumentException(errorMessage);
                }
                // Runs only after the key-count check passes, so the destination never receives a
                // delete with a partial key.
                var rowsAffected = await sourceTransfer.DestinationRepository.DeleteAsync(sourceTransfer.TableName, primaryKeyDataList);
                transferResult.NumberOfDestinationRowDeletes += rowsAffected;
            }
            catch (Exception ex)
            {
                errorMessage = $"Error deleting data from {sourceTransfer.TableName}";
                var clientId = _config.LocalDeviceId.ToString();
                // The source and destination sides write identical log text, so the message alone
                // does not show which side failed.
                Managers.Helpers.SyncHelper.Log(LogLevel.Error, errorMessage, sourceTransfer.TableName, clientId, ex.Message);
            }
        }

        #endregion
    }
}
