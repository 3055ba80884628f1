/*
 * Data contract request splitting payment method records of type tHE_SetPayMet_DestinationContract
 * into ones to update and ones to insert, with the DataLink from BaseApiRequest.
 */
using PantheonApi.Contracts.DataContracts.RC;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class TransferPaymentMethodsRequest : BaseApiRequest
    {
        [DataMember]
        public IEnumerable<tHE_SetPayMet_DestinationContract> PaymentMethodsToUpdate { get; set; }
        [DataMember]
        public IEnumerable<tHE_SetPayMet_DestinationContract> PaymentMethodsToInsert { get; set; }
    }
}
