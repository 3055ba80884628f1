/*
 * Tax record read by its Validate extension method: a ReferredId, a tax reference, a decimal
 * factor, a nullable timestamp and a code.
 */
namespace PantheonApi.Contracts.DataContracts.RC
{
    using System;

    public class tHE_SetTax_DestinationContract
    {
        public int ReferredId { get; set; }
        public string tax_ref { get; set; }
        public decimal factor { get; set; }
        public DateTime? system_version_uts { get; set; }
        public string code { get; set; }
    }
}
