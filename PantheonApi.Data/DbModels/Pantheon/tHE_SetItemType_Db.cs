/*
 * Data holder with acSetOfItem, acType and acName strings, a nullable change time and anQId.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tHE_SetItemType_Db
    {
        public string acSetOfItem { get; set; }
        public string acType { get; set; }
        public string acName { get; set; }
        public System.Nullable<System.DateTime> adTimeChg { get; set; }
        public int anQId { get; set; }
    }
}
