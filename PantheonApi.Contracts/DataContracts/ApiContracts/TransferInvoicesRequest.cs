/*
 * Data contract request carrying a collection of Rc_tRA_Move records with the DataLink inherited
 * from BaseApiRequest.
 */
using PantheonApi.Contracts.DataContracts.Pantheon;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class TransferInvoicesRequest : BaseApiRequest
    {
        [DataMember]
        public IEnumerable<Rc_tRA_Move> Invoices { get; set; }
    }
}
