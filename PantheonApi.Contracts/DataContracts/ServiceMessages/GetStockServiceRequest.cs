/*
 * Uses only the inherited date-range and paging filters; it adds no fields.
 */
using System.ComponentModel.DataAnnotations;

namespace PantheonApi.Contracts.DataContracts.ServiceMessages
{
    public class GetStockServiceRequest : BaseFilterServiceRequest
    { 
    }
}
