/*
 * Data holder with a single acPost string field.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tHE_SetPostCode
    {
        public string acPost { get; set; }
    }
}
