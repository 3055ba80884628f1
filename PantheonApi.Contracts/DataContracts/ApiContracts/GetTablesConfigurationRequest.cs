/*
 * Same members as GetTableFiltersRequest plus an integer ScheduleId, all marked as data members
 * alongside DataLink.
 */
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class GetTablesConfigurationRequest : BaseApiRequest
    {
        [DataMember]
        public int DeviceId { get; set; }

        [DataMember]
        public string DocType { get; set; }

        [DataMember]
        public int ScheduleId { get; set; }
    }
}
