using Dapper.Contrib.Extensions;

namespace PantheonApi.Data.DbModels.RC
{
    [Table("tRA_ComSite")]
    public class tRA_ComSite
    {
        public int site_id { get; set; }
        public string site_uid { get; set; }
    }
}
