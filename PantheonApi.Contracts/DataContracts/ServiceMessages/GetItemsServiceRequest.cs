/*
 * Filtered, pageable request for items with a flag to include deleted rows.
 */
using System.ComponentModel.DataAnnotations;

namespace PantheonApi.Contracts.DataContracts.ServiceMessages
{
    public class GetItemsServiceRequest : BaseFilterServiceRequest
    {
        public bool IncludeDeleted { get; set; }
    }
}
