/*
 * Filtered, pageable request for payment methods with a flag to include deleted rows.
 */
using System.ComponentModel.DataAnnotations;

namespace PantheonApi.Contracts.DataContracts.ServiceMessages
{
    public class GetPaymentMethodsServiceRequest : BaseFilterServiceRequest
    {
        public bool IncludeDeleted { get; set; }
    }
}
