/*
 * tHE_SetUm_Db inherits acUM from tHE_SetUm_Code_Db; its Table attribute makes Dapper.Contrib use
 * the table name tHE_SetUm rather than one derived from the class name.
 */
using Dapper.Contrib.Extensions;

namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tHE_SetUm_Code_Db
    {
        public string acUM { get; set; }
    }

    [Table("tHE_SetUm")]
    public class tHE_SetUm_Db : tHE_SetUm_Code_Db
    {
        public string acName { get; set; }
        public System.Nullable<System.DateTime> adTimeChg { get; set; }
        public int anQId { get; set; }
    }
}
