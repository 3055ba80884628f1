/*
 * Data contract request dividing measurement unit records of type tHE_SetUm_DestinationContract
 * into an update collection and an insert collection, plus the inherited DataLink.
 */
using PantheonApi.Contracts.DataContracts.RC;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class TransferMeasurementUnitsRequest : BaseApiRequest
    {
        [DataMember]
        public IEnumerable<tHE_SetUm_DestinationContract> MeasurementUnitsToUpdate { get; set; }
        [DataMember]
        public IEnumerable<tHE_SetUm_DestinationContract> MeasurementUnitsToInsert { get; set; }
    }
}
