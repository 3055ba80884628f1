/*
 * Synchronously manages sync schedules, the segment tables listed under a schedule, and the server
 * schedules tied to one. Lists come back as database row types, while a single schedule is read
 * and written as a SegmentSchedule contract. Insert and update members return strings, and deletes
 * return nothing.
 */
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using System.Collections.Generic;

namespace PantheonApi.Data.Repositories.PantheonRepositories.Interfaces
{
    public interface IPantheonSyncScheduleRepository
    {
        List<tPA_SyncSchedule> GetSchedules();
        SegmentSchedule GetSchedule(int scheduleId);
        string UpdateSchedule(SegmentSchedule schedule);
        string InsertSchedule(SegmentSchedule schedule);
        List<tPA_SyncSegmentTable> GetSegmentTables(int scheduleId);
        tPA_SyncSegmentTable GetSegmentTable(int id);
        void DeleteSegmentTable(int id);
        List<TableSyncConfiguration> GetDefaultTables();
        /// <summary>
        /// Takes a dictionary of int pairs rather than a segment table row.
        /// </summary>
        string InsertSegmentTable(Dictionary<int, int> values);
        List<tPA_SyncServerSchedule> GetServerSchedules(int scheduleId);
        string InsertServerSchedule(tPA_SyncServerSchedule serverSchedule);
        tPA_SyncServerSchedule GetServerSchedule(int id);
        string UpdateServerSchedule(tPA_SyncServerSchedule schedule);
        void DeleteServerSchedule(int id);
    }
}
