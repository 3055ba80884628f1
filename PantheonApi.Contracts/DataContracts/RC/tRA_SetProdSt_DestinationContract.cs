/*
 * Holds a quantity with a measurement unit code, an ident string and a child ident string.
 */
namespace PantheonApi.Contracts.DataContracts.RC
{
    public class tRA_SetProdSt_DestinationContract
    {
        public decimal quantity { get; set; }
        public string tHE_SetUm_acUm { get; set; }
        public string tHE_SetProdSt_acIdent { get; set; }
        public string tHE_SetProdSt_acIdentChild { get; set; }
    }
}
