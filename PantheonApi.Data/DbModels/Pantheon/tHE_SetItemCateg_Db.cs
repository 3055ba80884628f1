/*
 * Data holder with a classification code, a name, a nullable change time and an integer anQId.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tHE_SetItemCateg_Db
    {
        public string acClassif { get; set; }
        public string acName { get; set; }
        public System.Nullable<System.DateTime> adTimeChg { get; set; }
        public int anQId { get; set; }
    }
}
