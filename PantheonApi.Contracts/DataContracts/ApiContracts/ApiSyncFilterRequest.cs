/*
 * Data contract request with an optional DateTime window, Skip and Take paging values and an
 * IncludeDeleted flag; every field is nullable, so null means the caller left it unset.
 */
using System;
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class ApiSyncFilterRequest : BaseApiRequest
    {
        [DataMember]
        public DateTime? From { get; set; }
        [DataMember]
        public DateTime? To { get; set; }
        [DataMember]
        public int? Skip { get; set; }
        [DataMember]
        public int? Take { get; set; }
        [DataMember]
        public bool? IncludeDeleted { get; set; }
    }
}
