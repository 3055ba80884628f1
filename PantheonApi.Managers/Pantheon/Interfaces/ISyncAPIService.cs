/*
 * Declares the calls a sync client makes against central data: fetching logins, registering a cash
 * register, reading segment schedules, recording and updating sync cycles, moving a schedule's
 * next sync time, reading and reporting version information, and loading ad hoc data by doc type.
 * UpdateSyncCycle's data argument defaults to null, so callers may leave it out.
 */
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonSync.Common.Enumerations;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon.Interfaces
{
    public interface ISyncAPIService
    {
        Task<IEnumerable<PantheonUser>> GetLoginsFromCentral();
        Task<CashRegister> InsertCashierRegister(RegisterCashRegistersRequest registerCashRegistersRequest);
        Task<IEnumerable<SegmentSchedule>> GetSegmentSchedule(SyncSegmentScheduleRequest syncSegmentScheduleRequest);
        Task InsertIntoSyncCycle(SyncCycleData syncCycleData);
        Task UpdateSyncCycle(string syncCycleId, SyncCycleStatusEnum cycleStatus, string data = null);
        Task UpdateNextSyncDateTime(int scheduleId, DateTime nextSyncTime, string docType);
        Task<SysParamSys> GetLastVersion(int localBuildNo);
        Task UpdateVersionInfo(RegisterCashRegistersRequest version);
        Task<DataTable> GetAdHocData(string docType);
    }
}
