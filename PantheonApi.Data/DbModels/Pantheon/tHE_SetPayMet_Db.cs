/*
 * tHE_SetPayMet_Db inherits acPayMethod from tHE_SetPayMet_Code_Db and adds a name, a fiscal
 * group, a change time and anQId.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tHE_SetPayMet_Code_Db
    {
        public string acPayMethod { get; set; }
    }

    public class tHE_SetPayMet_Db : tHE_SetPayMet_Code_Db
    {    
        public string acName { get; set; }
        public System.Nullable<System.DateTime> adTimeChg { get; set; }
        public string acFiscalGroup { get; set; }
        public int anQId { get; set; }
    }
}
