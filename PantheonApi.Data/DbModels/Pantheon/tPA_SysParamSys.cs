/*
 * Plain data class holding two integers, anBuildNo and anRevision.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
   public class tPA_SysParamSys
    {
        public int anBuildNo { get; set; }
        public int anRevision { get; set; }
    }
}
