/*
 * Filtered, pageable request for item types with a flag to include deleted rows.
 */
using System.ComponentModel.DataAnnotations;

namespace PantheonApi.Contracts.DataContracts.ServiceMessages
{
    public class GetItemTypesServiceRequest : BaseFilterServiceRequest
    {
        public bool IncludeDeleted { get; set; }
    }
}
