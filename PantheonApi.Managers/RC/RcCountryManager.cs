/*
 * Looks up country rows for one local site, either by numeric id or by ISO code. Each call builds
 * a fresh RcCountryRepository from the given connection string and returns its task unchanged.
 */
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.Repositories.RcRepositories;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PantheonApi.Managers.RC
{
    public class RcCountryManager
    {
        internal Task<IEnumerable<tRA_SetCountry>> GetCountryByIdsAsync(string rcConnectionString, int localSiteId, List<int> ids)
        {
            return new RcCountryRepository(rcConnectionString).GetCountryByIdsAsync(localSiteId, ids);
        }

        internal Task<IEnumerable<tRA_SetCountry>> GetCountryByISOCodesAsync(string rcConnectionString, int localSiteId, List<string> codes)
        {
            return new RcCountryRepository(rcConnectionString).GetCountryByISOCodesAsync(localSiteId, codes);
        }
    }
}
