/*
 * tHE_SetTax_Db inherits acVATCode from tHE_SetTax_Code_Db and adds a name, a decimal anVAT, a
 * nullable change time and anQId.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tHE_SetTax_Code_Db
    {
        public string acVATCode { get; set; }
    }

    public class tHE_SetTax_Db : tHE_SetTax_Code_Db
    {        
        public string acName { get; set; }
        public decimal anVAT { get; set; }        
        public System.Nullable<System.DateTime> adTimeChg { get; set; }
        public int anQId { get; set; }
    }
}
