/*
 * Data contract pairing a DataLink with a list of item codes; it declares DataLink itself instead
 * of inheriting BaseApiRequest.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class ApiItemPartsFilterRequest
    {
        [DataMember]
        public string DataLink { get; set; }
        [DataMember]
        public List<string> ItemCodes { get; set; }
    }
}
