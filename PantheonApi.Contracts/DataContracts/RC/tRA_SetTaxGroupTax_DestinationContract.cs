/*
 * Links a tax code to a tax group code.
 */
namespace PantheonApi.Contracts.DataContracts.RC
{
    public class tRA_SetTaxGroupTax_DestinationContract
    {
        public string tax_code { get; set; }
        public string tax_group_code { get; set; }
    }
}
