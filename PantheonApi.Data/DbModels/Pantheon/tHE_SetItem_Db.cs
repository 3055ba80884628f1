/*
 * tHE_SetItem_Ident_Db carries only acIdent, and tHE_SetItem_Db inherits it and adds item details,
 * so a full record can be passed wherever the identifier type is expected.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tHE_SetItem_Ident_Db
    {
        public string acIdent { get; set; }
    }

    public class tHE_SetItem_Db : tHE_SetItem_Ident_Db
    {
        public string acUm { get; set; }
        public string acVATCode { get; set; }
        public string acClassif { get; set; }
        public string acName { get; set; }
        /// <summary>
        /// anRTPrice is float while the other amounts are decimal, needing explicit casts to mix;
        /// priceFee alone can be null.
        /// </summary>
        public float anRTPrice { get; set; }
        public decimal anSalePrice { get; set; }
        public decimal anMinStock { get; set; }
        public string acSetOfItem { get; set; }
        public System.Nullable<System.DateTime> adTimeChg { get; set; }
        public string acActive { get; set; }
        public string tHE_SetItemExtItemSubj_acCode { get; set; }
        public int anQId { get; set; }
        public decimal anVAT { get; set; }
        public decimal? priceFee { get; set; }
    }
}
