/*
 * Declares one asynchronous insert of a batch of Rc_tRA_CashReg records under a dataLink string,
 * answered with a DataTransferResponse.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using PantheonApi.Contracts.DataContracts.Pantheon;

namespace PantheonApi.Contracts.ServiceContracts
{
    public interface ICashRegistersService
    {
        Task<DataTransferResponse> InsertCashRegistersAsync(string dataLink, IEnumerable<Rc_tRA_CashReg> cashRegisters);
    }
}
