/*
 * Request carrying a list of item codes alongside the common destination and version fields.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PantheonApi.Contracts.DataContracts.ServiceMessages
{
    public class GetItemPartsServiceRequest : BaseServiceRequest
    {
        public List<string> ItemCodes { get; set; }
    }
}
