/*
 * Pairs the cash registers ready for insertion with the response collecting their errors and
 * validation messages.
 */
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Data.DbModels.Pantheon;
using System.Collections.Generic;

namespace PantheonApi.Managers.Pantheon
{
   public class CashRegistersTransformationData
    {
        public DataTransferResponse TransferResponse { get; set; }
        public IEnumerable<tHE_CashReg_Db> CashRegisters { get; set; }

    }
}
