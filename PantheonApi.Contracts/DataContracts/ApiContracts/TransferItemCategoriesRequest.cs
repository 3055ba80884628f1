/*
 * Data contract request splitting item category records into ones to update and ones to insert,
 * both of type tHE_SetItemCateg_DestinationContract, plus the inherited DataLink.
 */
using PantheonApi.Contracts.DataContracts.RC;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class TransferItemCategoriesRequest : BaseApiRequest
    {
        [DataMember]
        public IEnumerable<tHE_SetItemCateg_DestinationContract> ItemCategoriesToUpdate { get; set; }
        [DataMember]
        public IEnumerable<tHE_SetItemCateg_DestinationContract> ItemCategoriesToInsert { get; set; }
    }
}
