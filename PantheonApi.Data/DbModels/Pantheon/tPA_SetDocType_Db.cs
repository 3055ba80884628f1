/*
 * Adds five more string fields to the acDocType and acName inherited from tPA_SetDocType_Base_Db;
 * all are settable and null by default.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_SetDocType_Db : tPA_SetDocType_Base_Db
    {
        public string acIssuer { get; set; }
        public string acReceiver { get; set; }
        public string acDept { get; set; }
        public string acType { get; set; }
        public string acPayOrdCurr { get; set; }
    }
}
