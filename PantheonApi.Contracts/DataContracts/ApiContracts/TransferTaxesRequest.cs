/*
 * Data contract request dividing tax records of type tHE_SetTax_DestinationContract into an update
 * collection and an insert collection, with the inherited DataLink.
 */
using PantheonApi.Contracts.DataContracts.RC;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class TransferTaxesRequest : BaseApiRequest
    {
        [DataMember]
        public IEnumerable<tHE_SetTax_DestinationContract> TaxesToUpdate { get; set; }
        [DataMember]
        public IEnumerable<tHE_SetTax_DestinationContract> TaxesToInsert { get; set; }
    }
}
