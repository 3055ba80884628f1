/*
 * Data holder with a warehouse code, acIdent, a decimal anStock and a nullable change time.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tHE_Stock_Db
    {
        public string acWarehouse { get; set; }
        public decimal anStock { get; set; }
        public string acIdent { get; set; }
        public System.Nullable<System.DateTime> adTimeChg { get; set; }
    }
}
