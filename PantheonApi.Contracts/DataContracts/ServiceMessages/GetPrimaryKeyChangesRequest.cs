/*
 * Unlike the filter requests, From and To are non-nullable; left unset, each defaults to
 * DateTime.MinValue.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace PantheonApi.Contracts.DataContracts.ServiceMessages
{
    public class GetPrimaryKeyChangesRequest:BaseServiceRequest
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
    }
}
