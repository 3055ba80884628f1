/*
 * Loads primary key changes asynchronously, either as a mapped result or a regular result.
 */
using PantheonApi.Contracts.DataContracts;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Helpers
{
    internal interface IPrimaryKeyChangeLoader
    {
        Task<MappedPrimaryKeyChanges> LoadPKChanges();

        Task<RegularPrimaryKeyChanges> LoadChanges();
    }
}
