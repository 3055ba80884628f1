namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_SyncBuild
    {
        public int anBuildNo { get; set; }
    }
}
