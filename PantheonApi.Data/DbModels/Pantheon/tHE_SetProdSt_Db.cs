/*
 * Pairs acIdent with acIdentChild, a decimal quantity and an acUm string.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tHE_SetProdSt_Db
    {
        public string acIdent { get; set; }
        public string acIdentChild { get; set; }
        public decimal anQty { get; set; }
        public string acUm { get; set; }
    }
}
