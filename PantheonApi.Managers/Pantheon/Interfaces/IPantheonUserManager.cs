/*
 * Reads Pantheon users asynchronously, while the doc type table and subject contacts are returned
 * synchronously as DataTables.
 */
using PantheonApi.Contracts.DataContracts.Pantheon;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon.Interfaces
{
    public interface IPantheonUserManager
    {
        Task<IEnumerable<PantheonUser>> GetUsers();
        DataTable GetDocTypeTable(string docType);
        DataTable GetSubjectContacts();
    }
}
