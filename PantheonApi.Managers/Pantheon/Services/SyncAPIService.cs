/*
 * Client for the central sync server's HTTP API. Each method builds a request object, sends it
 * through ApiClientBase's MakeRequest or MakeGetRequest to an endpoint path under the configured
 * base address, and maps the reply. Credentials are copied from AppConfig once in the constructor,
 * while the base address is read from the same config on every call. Methods that return data
 * yield null when the response is missing or, where checked, not OK; only the cash-register and
 * segment-schedule calls log that through SyncHelper.Log.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Managers.Helpers;
using PantheonApi.Managers.Pantheon.Interfaces;
using PantheonSync.ApiHttpClient;
using PantheonSync.Common.Enumerations;
using CashRegister = PantheonApi.Contracts.DataContracts.ApiContracts.CashRegister;
using SysParamSys = PantheonApi.Contracts.DataContracts.ApiContracts.SysParamSys;

namespace PantheonApi.Managers.Pantheon.Services
{
    public class SyncAPIService : ApiClientBase, ISyncAPIService
    {
        private readonly AppConfig _config;

        private const string POST_CASH_REGISTER_URL = @"/api/PostCashRegister";
        private const string GET_SYNC_SEGMENT_SCHEDULE_URL = @"/api/GetSyncSegmentSchedule";
        private const string POST_SYNC_CYCLE_STATUS_URL = @"/api/PostSyncCycleStatus";
        private const string UPDATE_SYNC_CYCLE_STATUS_URL = @"/api/UpdateSyncCycleStatus";
        private const string UPDATE_SYNC_SCHEDULE_NEXTSYNC_URL = @"/api/UpdateSyncScheduleNextSync";
        private const string GET_LAST_VERSION = @"/api/GetLastVersion";
        private const string UPDATE_VERSION_SYNC_SERVER = @"/api/UpdateVersionInfo";
        
        public SyncAPIService(AppConfig config)
        {
            _config = config;
            // The credentials are copied into base-class fields once; assigning new values to the
            // config afterwards does not change them, whereas a changed ApiBaseAddress takes
            // effect on the next call.
            _API_USERNAME = _config.ApiUsername;
            _API_PASSWORD = _config.ApiPassword;
        }

        public async Task<CashRegister> InsertCashierRegister(RegisterCashRegistersRequest registerCashRegistersRequest)
        {
            

            var result = await MakeRequest<RegisterCashRegistersRequest, RegisterCashRegistersResponse>(
                    registerCashRegistersRequest,
                    _config.ApiBaseAddress,
                    POST_CASH_REGISTER_URL,
                    "xml",
                    "json")
                ;

            // A null result and a not-OK result are logged with different messages, so the log
            // shows whether nothing came back or the server reported a failure. Both paths return
            // null.
            if (result == null)
            {
                SyncHelper.Log("Error", "Cash register response is null.", "API");
                return null;
            }

            if (!result.IsOk)
            {
                // The server's Message is passed as the exception text of the log entry.
                SyncHelper.Log("Error", "Cash register response status code is not OK.", "API",
                    exception: result.Message);
                return null;
            }

            // Only the first cash register in the response is returned; an empty list gives null,
            // and any further entries are dropped.
            return result.CashRegisters.FirstOrDefault();
        }

        public async Task<IEnumerable<SegmentSchedule>> GetSegmentSchedule(SyncSegmentScheduleRequest syncSegmentScheduleRequest)
        {
            var response = await MakeRequest<SyncSegmentScheduleRequest, SyncSegmentScheduleResponse>(
                    syncSegmentScheduleRequest,
                    _config.ApiBaseAddress,
                    GET_SYNC_SEGMENT_SCHEDULE_URL,
                    "xml",
                    "json")
            ;

            if (response == null)
            {
                SyncHelper.Log("Error", "Sync segment schedule response is null.", "API");
                return null;
            }

            if (!response.IsOk)
            {
                SyncHelper.Log("Error", "Sync segment schedule response status code is not OK.", "API",
                    exception: response.Message);
                return null;
            }

            // The schedules collection from the response is handed back as it is, without copying
            // or filtering.
            return response.SegmentSchedules;
        }

        public async Task InsertIntoSyncCycle(SyncCycleData syncCycleData)
        {
            // Copies the contract fields one-to-one onto the prefixed member names of the
            // tPA_SyncCycle model, which is the type sent to the endpoint.
            var cycleData = new tPA_SyncCycle
            {
                acData = syncCycleData.Data,
                acId = syncCycleData.Id,
                acStatus = syncCycleData.Status,
                adEnded = syncCycleData.Ended,
                adFromParameter = syncCycleData.FromParameter,
                adStarted = syncCycleData.Started,
                adToParameter = syncCycleData.ToParameter,
                anDeviceId = syncCycleData.DeviceId
            };

            var result = await MakeRequest<tPA_SyncCycle, SyncCycleResponse>(
                    cycleData,
                    _config.ApiBaseAddress,
                    POST_SYNC_CYCLE_STATUS_URL,
                    "xml",
                    "json")
                ;
        }

        public async Task UpdateSyncCycle( string syncCycleId, SyncCycleStatusEnum cycleStatus, string data = null)
        {
            // Sends a partial record: only id, status as the enum member name, optional data and
            // an end time are set, so the other members go out with their defaults. adEnded is the
            // local clock at call time, not a caller-supplied value.
            var cycleData = new tPA_SyncCycle()
            {
                acData = data,
                acId = syncCycleId,
                acStatus = cycleStatus.ToString(),
                adEnded = System.DateTimeOffset.Now,
            };

            var result = await MakeRequest<tPA_SyncCycle, SyncCycleResponse>(
                    cycleData,
                    _config.ApiBaseAddress,
                    UPDATE_SYNC_CYCLE_STATUS_URL,
                    "xml",
                    "json")
                ;          
        }

        public async Task UpdateNextSyncDateTime(int scheduleId, System.DateTime nextSyncTime, string docType)
        {
            // Reuses the schedule request type with just id, next sync time and doc type filled
            // in, posted to a different endpoint than GetSegmentSchedule.
            var updateRequest = new SyncSegmentScheduleRequest
            {
                ScheduleId = scheduleId,
                NextSyncTime = nextSyncTime,
                DocType = docType,
            };

            var result = await MakeRequest<SyncSegmentScheduleRequest, SyncSegmentScheduleResponse>(
                    updateRequest,
                    _config.ApiBaseAddress,
                    UPDATE_SYNC_SCHEDULE_NEXTSYNC_URL,
                    "xml",
                    "json")
                ;
        }

        public async Task<SysParamSys> GetLastVersion(int localBuildNo)
        {
            var lastVersionRequest = new LastVersionRequest
            {
                anBuildNo = localBuildNo
            };

            var result= await MakeRequest<LastVersionRequest, LastVersionResponse>(
                    lastVersionRequest,
                    _config.ApiBaseAddress,
                    GET_LAST_VERSION,
                    "xml",
                    "json")
                ;

            // The server's SysParamSys is returned only for a non-null, OK response; otherwise the
            // result is null and nothing is logged.
            if (result != null && result.IsOk)
                return result.SysParamSys;

            return null;
        }

        public async Task UpdateVersionInfo(RegisterCashRegistersRequest version)
        {
            // Uses the cash-register request and response types, but posts to the version-info
            // endpoint instead of the registration one.
            var result = await MakeRequest<RegisterCashRegistersRequest, RegisterCashRegistersResponse>(
                    version,
                    _config.ApiBaseAddress,
                    UPDATE_VERSION_SYNC_SERVER,
                    "xml",
                    "json")
                ;
        }

        public async Task<IEnumerable<PantheonUser>> GetLoginsFromCentral()
        {
            // This is a GET with no request body and an inline path, and it passes "json" where
            // the POST calls pass "xml" as the first of the two format strings. There is no IsOk
            // check or logging.
            var result = await MakeGetRequest<IEnumerable<PantheonUser>>(
                    _config.ApiBaseAddress,
                    "/api/PantheonUser",
                    "json",
                    "json");

            if (result != null)
                return result;

            return null;
        }

        public async Task<DataTable> GetAdHocData(string docType)
        {
            var adHocRequest = new AdHocRequest
            {
                acDocType = docType
            };

            // The reply is read straight into a DataTable rather than a response wrapper, so there
            // is no IsOk flag to test, and a null result reaches the caller as null.
            var result = await MakeRequest<AdHocRequest, DataTable>(
                    adHocRequest,
                    _config.ApiBaseAddress,
                    "/api/AdHoc",
                    "xml",
                    "json")
                ;

            if (result != null)
                return result;

            return null;
        }
    }
}
