/*
 * Request that adds a set of integer ids to the common destination and version fields.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PantheonApi.Contracts.DataContracts.ServiceMessages
{
    public class GetByIdsServiceRequest: BaseServiceRequest
    {
        public IEnumerable<int> Ids { get; set; }
    }
}
