/*
 * Base data class holding just acDocType and acName, which tPA_SetDocType_Db extends.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
  public class tPA_SetDocType_Base_Db
    {
        public string acDocType { get; set; }
        public string acName { get; set; }
    }
}
