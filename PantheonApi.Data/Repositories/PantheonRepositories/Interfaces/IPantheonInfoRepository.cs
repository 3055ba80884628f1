/*
 * Exposes one async read that returns a single tPA_SysParamSys record as the last version.
 */
using PantheonApi.Data.DbModels.Pantheon;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.PantheonRepositories.Interfaces
{
    public interface IPantheonInfoRepository
    {
        Task<tPA_SysParamSys> GetLastVersion();
    }
}
