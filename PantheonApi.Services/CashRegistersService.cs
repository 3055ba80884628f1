using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Contracts.ServiceContracts;
using PantheonApi.Managers.Pantheon;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PantheonApi.Services
{
    public class CashRegistersService : ICashRegistersService
    {
        private CashRegisterManager _cashRegisterManager;

        public CashRegistersService()
        {
            _cashRegisterManager = new CashRegisterManager();
        }
        public Task<DataTransferResponse> InsertCashRegistersAsync(string dataLink, IEnumerable<Rc_tRA_CashReg> cashRegisters)
        {
            return _cashRegisterManager.InsertCashRegistersAsync(dataLink, cashRegisters);
        }
    }
}
