/*
 * Request that adds a set of codes to the common destination and version fields.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PantheonApi.Contracts.DataContracts.ServiceMessages
{
    public class GetByCodeServiceRequest: BaseServiceRequest
    {
        public IEnumerable<string> Codes { get; set; }
    }
}
