/*
 * Declares the tax transfer shapes: a code-only base, a full tax contract with tax_id, tax_ref,
 * factor, timestamp and anQId, and a batch of taxes, deleted codes and code changes.
 */
namespace PantheonApi.Contracts.DataContracts.RC
{
    using System;
    using System.Collections.Generic;

    public class tRA_SetTax_Base_DestinationContract
    {
        public string code { get; set; }
    }

    public class tRA_SetTax_DestinationContract : tRA_SetTax_Base_DestinationContract
    {
        public int tax_id { get; set; }
        public string tax_ref { get; set; }
        public decimal factor { get; set; }
        public DateTime? system_version_uts { get; set; }
        public int anQId { get; set; }
    }

    public class tRA_TaxesWithDeletes_DestinationContract
    {
        public IEnumerable<tRA_SetTax_DestinationContract> Taxes { get; set; }
        /// <summary>
        /// Entries here carry only a code, so a deletion needs no other tax field.
        /// </summary>
        public IEnumerable<tRA_SetTax_Base_DestinationContract> DeletedTaxCodes { get; set; }
        public IEnumerable<CodeChanges> ChangedTaxCodes { get; set; }
    }
}
