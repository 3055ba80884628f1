/*
 * Data holder pairing an acSubject with an acWayOfSale string.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tHE_SetSubj_CodeMap_Db
    {
        public string acSubject { get; set; }
        public string acWayOfSale { get; set; }
    }
}
