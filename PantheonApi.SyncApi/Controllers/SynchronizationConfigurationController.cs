/*
 * Serves table synchronization configuration and table filters to devices, passing each POST to
 * the injected ISyncConfigurationManager and returning its result. Because the route prefix is
 * empty, each action carries its full path: two sit under api/pa and one directly under api. The
 * authentication and API logging filters apply to every action.
 */
using System.Threading.Tasks;
using System.Web.Http;
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.SyncApi.Filters;

namespace PantheonApi.SyncApi.Controllers
{
    [RoutePrefix("")]
    [PantheonApiAuthenticationFilter]
    [ApiLoggingFilter]
    public class SynchronizationConfigurationController : ApiController
    {
        private readonly ISyncConfigurationManager _syncConfigurationManager;

        public SynchronizationConfigurationController(ISyncConfigurationManager syncConfigurationManager)
        {
            _syncConfigurationManager = syncConfigurationManager;
        }

        [HttpPost]
        [Route("api/pa/SynchronizationConfiguration/Get")]
        public async Task<TablesSyncConfiguration> GetSynchronizationConfiguration(GetTablesConfigurationRequest request)
        {
            // Only the device id is sent to the manager here, whereas the segment variant below
            // passes the whole request object.
            return await _syncConfigurationManager.GetTablesSynchronizationConfiguration(request.DeviceId);
        }
        
        [HttpPost]
        [Route("api/GetSegmentTablesConfiguration")]
        public async Task<TablesSyncConfiguration> GetSegmentSynchronizationConfiguration(GetTablesConfigurationRequest request)
        {
            return await _syncConfigurationManager.GetSegmentTablesSynchronizationConfiguration(request);
        }

        [HttpPost]
        [Route("api/pa/SynchronizationConfiguration/GetFilters")]
        public async Task<TableFilters> GetTableFilters(GetTableFiltersRequest request)
        {
            // Filters are looked up by device id alone; the rest of the request is not used.
            return await _syncConfigurationManager.GetTableFilters(request.DeviceId);
        }
    }
}
