/*
 * Filtered, pageable request for measurement units, optionally including deleted rows.
 */
namespace PantheonApi.Contracts.DataContracts.ServiceMessages
{
    public class GetMeasurementUnitsServiceRequest : BaseFilterServiceRequest
    {
        public bool IncludeDeleted { get; set; }
    }
}
