/*
 * Plain data class with one string property, acPrimCurrency.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_SysParam
    {
        public string acPrimCurrency { get; set; }
    }
}
