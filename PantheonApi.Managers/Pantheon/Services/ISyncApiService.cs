/*
 * Extends the base sync service contract and redeclares the cash register insertion method with
 * its own signature.
 */
using PantheonApi.Contracts.DataContracts.ApiContracts;
using System.Threading.Tasks;

namespace PantheonApi.Managers.Pantheon.Services
{
    public interface ISyncAPIService : Interfaces.ISyncAPIService
    {
        /// <summary>
        /// `new` hides the inherited member, so calls made through this interface bind to this
        /// declaration.
        /// </summary>
        new Task<CashRegister> InsertCashierRegister(RegisterCashRegistersRequest registerCashRegistersRequest);
    }
}
