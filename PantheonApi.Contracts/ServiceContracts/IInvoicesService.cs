/*
 * Declares one asynchronous insert of Rc_tRA_Move records under a dataLink string, answered with a
 * DataTransferResponse.
 */
using System.Collections.Generic;
using PantheonApi.Contracts.DataContracts.Pantheon;
using System.Threading.Tasks;

namespace PantheonApi.Contracts.ServiceContracts
{
    public interface IInvoicesService
    {
        Task<DataTransferResponse> InsertInvoicesAsync(string dataLink, IEnumerable<Rc_tRA_Move> invoices);
    }
}
