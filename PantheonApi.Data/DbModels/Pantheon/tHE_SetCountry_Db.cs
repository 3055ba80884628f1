/*
 * Data holder with two string fields, acCountry and acISOCode, and no logic.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tHE_SetCountry_Db
    {
        public string acCountry { get; set; }
        public string acISOCode { get; set; }
    }
}
