/*
 * Data contract request adding integer Ids to the DataLink it inherits from BaseApiRequest.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class ApiIdsRequest : BaseApiRequest
    {
        [DataMember]
        public IEnumerable<int> Ids { get; set; }
    }
}
