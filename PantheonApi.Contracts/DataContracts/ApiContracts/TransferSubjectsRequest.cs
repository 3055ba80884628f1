/*
 * Data contract request holding subject records of type tHE_SetSubj_DestinationContract in
 * separate update and insert collections, plus the inherited DataLink.
 */
using PantheonApi.Contracts.DataContracts.RC;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class TransferSubjectsRequest : BaseApiRequest
    {
        [DataMember]
        public IEnumerable<tHE_SetSubj_DestinationContract> SubjectsToUpdate { get; set; }
        [DataMember]
        public IEnumerable<tHE_SetSubj_DestinationContract> SubjectsToInsert { get; set; }
    }
}
