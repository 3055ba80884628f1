/*
 * Reads and writes sync schedules, the tables assigned to each schedule and per-document-type
 * server schedules in the central database through Dapper. Each public method takes its SQL from a
 * private query method, opens a new SqlConnection from the configured connection string, runs one
 * command and disposes the connection, so calls share no state. Insert and update methods return
 * an empty string on success and the SqlException message on failure instead of throwing, while
 * reads return null or an empty list when nothing matches. Saving a schedule flagged as default
 * also creates server-schedule rows for the document types found in tPA_SyncServer.
 */
using Dapper;
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;

namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    public class PantheonSyncScheduleRepository : IPantheonSyncScheduleRepository
    {
        public PantheonSyncScheduleRepository()
        {
        }

        #region Schedule

        /// <summary>
        /// Returns every schedule row unfiltered; the query does not select adNextSyncTime, so any
        /// member mapped to it keeps its default value.
        /// </summary>
        public List<tPA_SyncSchedule> GetSchedules()
        {
            var query = GetTpaSyncSchedulesQuery();

            using (SqlConnection connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                return connection.Query<tPA_SyncSchedule>(query).ToList();
            }
        }

        public SegmentSchedule GetSchedule(int scheduleId)
        {
            var query = GetTpaSyncScheduleQuery();

            var parameters = new
            {
                scheduleId = scheduleId
            };

            using (SqlConnection connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                // FirstOrDefault yields null when no row has this anQId, and the method passes
                // that null to the caller.
                var schedule = connection.Query<SegmentSchedule>(query, parameters).FirstOrDefault();
                if (schedule == null)
                {
                    return null;
                }
                return schedule;
            }
        }

        /// <summary>
        /// Writes the schedule's fields back by anQId; an unknown id updates nothing and still
        /// returns an empty string, because no affected-row count is checked.
        /// </summary>
        public string UpdateSchedule(SegmentSchedule schedule)
        {
            var query = UpdateSyncScheduleQuery();


            var connectionString = GetConnectionString();
            var returnMessage = string.Empty;



            // nextSync is not stored on the schedule row itself; the SQL uses it only for
            // server-schedule rows inserted when isDefault is true.
            var parameters = new
            {
                scheduleId = schedule.anQId,
                name = schedule.acName,
                sequence = schedule.anSequence,
                active = schedule.abActive,
                isDefault = schedule.abIsDefault,
                startTime = schedule.adSyncStartTime,
                nextSync = schedule.adNextSyncTime,
                timePeriod = schedule.anTimePeriod
            };

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // Only SqlException is caught, and Open sits outside the try, so connection
                // failures still propagate as exceptions.
                try
                {
                    connection.Execute(query, parameters);
                }
                catch (SqlException sqlEx)
                {
                    returnMessage = sqlEx.Message;
                }
            }

            return returnMessage;
        }

        /// <summary>
        /// Same result convention as UpdateSchedule, but the new row's identity is not returned to
        /// the caller.
        /// </summary>
        public string InsertSchedule(SegmentSchedule schedule)
        {
            var query = InsertSyncScheduleQuery();


            var connectionString = GetConnectionString();
            var returnMessage = string.Empty;



            // No scheduleId is passed because the database assigns it, and the default branch of
            // the SQL reads it back with SCOPE_IDENTITY().
            var parameters = new
            {
                name = schedule.acName,
                sequence = schedule.anSequence,
                startTime = schedule.adSyncStartTime,
                timePeriod = schedule.anTimePeriod,
                nextSync = schedule.adNextSyncTime,
                active = schedule.abActive,
                isDefault = schedule.abIsDefault
            };

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                try
                {
                    connection.Execute(query, parameters);
                }
                catch (SqlException sqlEx)
                {
                    returnMessage = sqlEx.Message;
                }
            }

            return returnMessage;
        }

        #endregion

        #region SegmentTable

        /// <summary>
        /// Returns the segment-table rows of one schedule, each with its table name joined from
        /// tPA_SyncTable.
        /// </summary>
        public List<tPA_SyncSegmentTable> GetSegmentTables(int scheduleId)
        {
            var query = GetTpaSyncSegmentTablesQuery();

            var parameters = new
            {
                scheduleId = scheduleId
            };

            using (SqlConnection connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                return connection.Query<tPA_SyncSegmentTable>(query, parameters).ToList();
            }
        }

        public tPA_SyncSegmentTable GetSegmentTable(int id)
        {
            var query = GetTpaSyncSegmentTableQuery();

            var parameters = new
            {
                id = id
            };

            using (SqlConnection connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                // Null when no segment-table row has this anQId.
                var segmentTable = connection.Query<tPA_SyncSegmentTable>(query, parameters).FirstOrDefault();
                if (segmentTable == null)
                {
                    return null;
                }
                return segmentTable;
            }
        }

        /// <summary>
        /// Removes one segment-table row by anQId; nothing is returned, so a missing id is
        /// indistinguishable from a deletion.
        /// </summary>
        public void DeleteSegmentTable(int id)
        {
            var query = DeleteTpaSyncSegmentTableQuery();

            var parameters = new
            {
                id = id
            };

            using (SqlConnection connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                connection.Query(query, parameters);
            }
        }

        /// <summary>
        /// Lists every table in tPA_SyncTable that can be assigned to a schedule, not only those
        /// already in a segment.
        /// </summary>
        public List<TableSyncConfiguration> GetDefaultTables()
        {
            var query = GetDefaultTablesQuery();
            using (SqlConnection connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                return connection.Query<TableSyncConfiguration>(query).ToList();
            }
        }

        public string InsertSegmentTable(Dictionary<int, int> values)  //Table Id, scheduleId
        {
            var connectionString = GetConnectionString();
            var returnMessage = string.Empty;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // Unlike the other writers, Open is inside the try and any Exception is caught, so
                // connection failures also come back as a message.
                try
                {
                    connection.Open();
                    var query = InsertSegmentTableQuery();
                    connection.Execute(query, values);
                }
                catch (Exception ex)
                {
                    returnMessage = ex.Message;
                }
            }

            return returnMessage;
        }


        #endregion

        #region ServerSyncSchedule

        /// <summary>
        /// Returns all server-schedule rows of one schedule, or an empty list.
        /// </summary>
        public List<tPA_SyncServerSchedule> GetServerSchedules(int scheduleId)
        {
            var query = GetTpaSyncServerSchedulesQuery();

            var parameters = new
            {
                scheduleId = scheduleId
            };

            using (SqlConnection connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                return connection.Query<tPA_SyncServerSchedule>(query, parameters).ToList();
            }
        }

        /// <summary>
        /// Adds one server-schedule row for the given schedule and document type, reporting SQL
        /// errors through the returned string.
        /// </summary>
        public string InsertServerSchedule(tPA_SyncServerSchedule serverSchedule)
        {
            var query = InsertSyncServerScheduleQuery();


            var connectionString = GetConnectionString();
            var returnMessage = string.Empty;


            var parameters = new
            {
                scheduleId = serverSchedule.anScheduleId,
                docType = serverSchedule.acDocType,
                startTime = serverSchedule.adSyncStartTime,
                timePeriod = serverSchedule.anTimePeriod,
                nextSync = serverSchedule.adNextSyncTime
            };

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                try
                {
                    connection.Execute(query, parameters);
                }
                catch (SqlException sqlEx)
                {
                    returnMessage = sqlEx.Message;
                }
            }

            return returnMessage;
        }

        public tPA_SyncServerSchedule GetServerSchedule(int id)
        {
            var query = GetTpaSyncServerScheduleQuery();

            var parameters = new
            {
                id = id
            };

            using (SqlConnection connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                // Null when no server-schedule row has this anQId.
                var serverSchedule = connection.Query<tPA_SyncServerSchedule>(query, parameters).FirstOrDefault();
                if (serverSchedule == null)
                {
                    return null;
                }
                return serverSchedule;
            }
        }

        /// <summary>
        /// Updates one server-schedule row by anQId; anScheduleId is not changed, so a row cannot
        /// be moved to another schedule here.
        /// </summary>
        public string UpdateServerSchedule(tPA_SyncServerSchedule schedule)
        {
            var query = UpdateSyncServerScheduleQuery();

            var connectionString = GetConnectionString();
            var returnMessage = string.Empty;



            var parameters = new
            {
                id = schedule.anQId,
                docType = schedule.acDocType,
                startTime = schedule.adSyncStartTime,
                nextSync = schedule.adNextSyncTime,
                timePeriod = schedule.anTimePeriod
            };

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                try
                {
                    connection.Execute(query, parameters);
                }
                catch (SqlException sqlEx)
                {
                    returnMessage = sqlEx.Message;
                }
            }

            return returnMessage;
        }

        /// <summary>
        /// Deletes one server-schedule row by anQId and reports nothing back.
        /// </summary>
        public void DeleteServerSchedule(int id)
        {
            var query = DeleteTpaSyncServerScheduleQuery();

            var parameters = new
            {
                id = id
            };

            using (SqlConnection connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();
                connection.Query(query, parameters);
            }
        }
        #endregion

        /// <summary>
        /// Read from application configuration on every call; if that entry is missing, the indexer
        /// returns null and reading ConnectionString throws NullReferenceException.
        /// </summary>
        private string GetConnectionString()
        {
            return ConfigurationManager.ConnectionStrings[" datalab - CentralDBConnection"].ConnectionString;
        }

        private string GetTpaSyncSchedulesQuery()
        {
            return @"
                SELECT 
                    anQId, acName, anSequence, abActive, abIsDefault, adSyncStartTime, anTimePeriod
                FROM 
                    dbo.tPA_SyncSchedule
            ";
        }

        /// <summary>
        /// Same column list as the unfiltered query, restricted to one anQId.
        /// </summary>
        private string GetTpaSyncScheduleQuery()
        {
            return @"
                SELECT 
                    anQId, acName, anSequence, abActive, abIsDefault, adSyncStartTime, anTimePeriod
                FROM 
                    dbo.tPA_SyncSchedule
                WHERE anQId = @scheduleId
            ";
        }

        /// <summary>
        /// Both statements run in one batch, and nothing here wraps them in a transaction.
        /// </summary>
        private string UpdateSyncScheduleQuery()
        {
            return @"
            BEGIN
                UPDATE 
                    dbo.tPA_SyncSchedule SET
                    acName = @name,
                    anSequence = @sequence,
                    abActive = @active,
                    abIsDefault = @isDefault,
                    adSyncStartTime = @startTime,
                    anTimePeriod = @timePeriod
                WHERE anQId = @scheduleId;
               
                IF(@isDefault = 1)
                    BEGIN
                        INSERT INTO tPA_SyncServerSchedule (anScheduleId, acDocType, adSyncStartTime, adNextSyncTime, anTimePeriod)
                        SELECT @scheduleId, (SELECT acDocType), @startTime, @nextSync, @timePeriod
                        FROM tPA_SyncServer WHERE acDocType NOT IN (SELECT acDocType FROM tPA_SyncServerSchedule where anScheduleId = @scheduleId);
                    END
             END
            ";
        }

        /// <summary>
        /// The schedule row stores no next-sync time, and nextSync reaches only the server-schedule
        /// rows.
        /// </summary>
        private string InsertSyncScheduleQuery()
        {
            return @"
            BEGIN
                INSERT INTO dbo.tPA_SyncSchedule (acName, anSequence, abActive, abIsDefault, adSyncStartTime, anTimePeriod)
                VALUES (@name, @sequence, @active, @isDefault, @startTime, @timePeriod);

                if(@isDefault = 1)
                    BEGIN
                        INSERT INTO tPA_SyncServerSchedule (anScheduleId, acDocType, adSyncStartTime, adNextSyncTime, anTimePeriod)
                        SELECT SCOPE_IDENTITY(), (SELECT acDocType), @startTime, @nextSync, @timePeriod FROM tPA_SyncServer;
                    END
            END
            ";
        }

        #region segmentqueries
        /// <summary>
        /// The inner join drops segment rows whose anTableId has no match in tPA_SyncTable.
        /// </summary>
        private string GetTpaSyncSegmentTablesQuery()
        {
            return @"
                SELECT 
                anQId, anTableId, anScheduleId, b.acTableName
                FROM 
                    tPA_SyncSegmentTable a
                JOIN tPA_SyncTable b on a.anTableId = b.anId
                WHERE anScheduleId = @scheduleId
            ";
        }

        private string GetTpaSyncSegmentTableQuery()
        {
            return @"
                SELECT 
                anQId, anTableId, anScheduleId, b.acTableName
                FROM 
                    tPA_SyncSegmentTable a
                JOIN tPA_SyncTable b on a.anTableId = b.anId
                WHERE anQId = @id";
        }

        private string DeleteTpaSyncSegmentTableQuery()
        {
            return @"DELETE FROM tPA_SyncSegmentTable WHERE anQId = @id";
        }

        /// <summary>
        /// The aliases give Dapper the column names TableId and TableName to match against
        /// TableSyncConfiguration members.
        /// </summary>
        private string GetDefaultTablesQuery()
        {
            return @"
                SELECT anId TableId, acTableName TableName FROM tPA_SyncTable";
        }
        private string InsertSegmentTableQuery()
        {
            return @"INSERT INTO tPA_SyncSegmentTable (anTableId, anScheduleId) values (@Key, @Value)";
        }
        #endregion

        #region serverScheduleQueries
        private string GetTpaSyncServerSchedulesQuery()
        {
            return @"
                  SELECT anQId, anScheduleId, acDocType, adSyncStartTime, adNextSyncTime, anTimePeriod 
                  FROM tPA_SyncServerSchedule
                  WHERE anScheduleId = @scheduleId
                ";
        }

        /// <summary>
        /// Called for single manual inserts; default schedules get their rows from the schedule
        /// queries instead.
        /// </summary>
        private string InsertSyncServerScheduleQuery()
        {
            return @"
                INSERT INTO dbo.tPA_SyncServerSchedule (anScheduleId, acDocType, adSyncStartTime, adNextSyncTime, anTimePeriod)
                VALUES (@scheduleId, @docType, @startTime, @nextSync, @timePeriod);
            ";
        }
        public string GetTpaSyncServerScheduleQuery()
        {
            return @"
                SELECT 
                    anQId, anScheduleId, acDocType, adSyncStartTime, adNextSyncTime, anTimePeriod
                FROM 
                    dbo.tPA_SyncServerSchedule
                WHERE anQId = @id
            ";
        }

        public string UpdateSyncServerScheduleQuery()
        {
            return @"
                UPDATE 
                    dbo.tPA_SyncServerSchedule SET
                    acDocType = @docType,
                    adSyncStartTime = @startTime,
                    adNextSyncTime = @nextSync,
                    anTimePeriod = @timePeriod
                WHERE anQId = @id;
            ";
        }

        private string DeleteTpaSyncServerScheduleQuery()
        {
            return @"DELETE FROM tPA_SyncServerSchedule WHERE anQId = @id";
        }

        #endregion

    }
}
