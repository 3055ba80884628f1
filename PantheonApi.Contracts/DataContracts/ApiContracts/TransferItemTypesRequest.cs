/*
 * Data contract request holding tHE_SetItemType_DestinationContract records in two separate
 * collections, one to update and one to insert, with the inherited DataLink.
 */
using PantheonApi.Contracts.DataContracts.RC;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class TransferItemTypesRequest : BaseApiRequest
    {
        [DataMember]
        public IEnumerable<tHE_SetItemType_DestinationContract> ItemTypesToUpdate { get; set; }
        [DataMember]
        public IEnumerable<tHE_SetItemType_DestinationContract> ItemTypesToInsert { get; set; }
    }
}
