/*
 * Maps tRA_SetCountry rows: a numeric id, a name and a country code.
 */
using Dapper.Contrib.Extensions;

namespace PantheonApi.Data.DbModels.RC
{
    [Table("tRA_SetCountry")]
    public class tRA_SetCountry
    {
        public int anCountryId { get; set; }
        public string acCountry { get; set; }
        public string acCountryCode { get; set; }
    }
}
