/*
 * Data contract request giving a From–To DateTime window plus the inherited DataLink; an unset
 * bound is DateTime.MinValue.
 */
using System;
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class ApiPrimaryKeyChangesRequest : BaseApiRequest
    {
        [DataMember]
        public DateTime From { get; set; }
        [DataMember]
        public DateTime To { get; set; }
    }
}
