/*
 * Data contract request adding a collection of string codes to the inherited DataLink.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class ApiCodesRequest : BaseApiRequest
    {
        [DataMember]
        public IEnumerable<string> Codes { get; set; }
    }
}
