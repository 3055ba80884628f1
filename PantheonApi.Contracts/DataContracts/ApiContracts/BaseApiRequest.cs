/*
 * Data contract base supplying the DataLink string that derived requests inherit.
 */
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class BaseApiRequest
    {
        [DataMember]
        public string DataLink { get; set; }
    }
}
