/*
 * Data contract request carrying Rc_tRA_CashReg records beside the inherited DataLink; the
 * collection is null when unset.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PantheonApi.Contracts.DataContracts.Pantheon;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class TransferCashRegistersRequest : BaseApiRequest
    {
        [DataMember]
        public IEnumerable<Rc_tRA_CashReg> CashRegisters { get; set; }
    }
}
