/*
 * Filtered, pageable request for taxes with a flag to include deleted rows.
 */
using System.ComponentModel.DataAnnotations;

namespace PantheonApi.Contracts.DataContracts.ServiceMessages
{
    public class GetTaxesServiceRequest : BaseFilterServiceRequest
    {
        public bool IncludeDeleted { get; set; }
    }
}
