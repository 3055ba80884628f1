/*
 * Adds optional date-range and paging fields to the base request, then a deleted-rows flag for
 * item categories; every filter field is nullable, so any may be left unset.
 */
using System;

namespace PantheonApi.Contracts.DataContracts.ServiceMessages
{
    public class BaseFilterServiceRequest : BaseServiceRequest
    {
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public int? Skip { get; set; }
        public int? Take { get; set; }
    }

    public class GetItemCategoriesServiceRequest : BaseFilterServiceRequest
    {
        public bool IncludeDeleted { get; set; }
    }

}
