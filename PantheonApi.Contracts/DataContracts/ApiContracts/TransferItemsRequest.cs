/*
 * Data contract request sending item records as two tHE_SetItem_DestinationContract collections,
 * one for updates and one for inserts, beside the inherited DataLink.
 */
using PantheonApi.Contracts.DataContracts.RC;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class TransferItemsRequest : BaseApiRequest
    {
        [DataMember]
        public IEnumerable<tHE_SetItem_DestinationContract> ItemsToUpdate { get; set; }
        [DataMember]
        public IEnumerable<tHE_SetItem_DestinationContract> ItemsToInsert { get; set; }
    }
}
