/*
 * User repository contract that mixes asynchronous user lookups and password setting with
 * synchronous reads returning a DataTable for a doc type and for subject contacts.
 */
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
namespace PantheonApi.Data.Repositories.PantheonRepositories
{
    public interface IPantheonUserRepository
    {
        Task<DbUser> GetUserByUserName(string userName);
        /// <summary>
        /// Returns Task&lt;object&gt;, so callers receive an untyped result.
        /// </summary>
        Task<object> SetPaswordForUser(string userName, byte[] salt, byte[] key);
        Task<IEnumerable<PantheonUser>> GetUsers();
        DataTable GetDocTypeTable(string docType);
        DataTable GetSubjectContacts();
    }
}
