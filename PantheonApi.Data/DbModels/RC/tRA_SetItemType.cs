using Dapper.Contrib.Extensions;
using System;

namespace PantheonApi.Data.DbModels.RC
{
    [Table("tRA_SetItemType")]
    public class tRA_SetItemType
    {
        public int setItemType_id { get; set; }
        public string setItemType_uid { get; set; }
        public string acName { get; set; }
        public string acSetOfItem { get; set; }
        public string acType { get; set; }
        public DateTime version_uts { get; set; }
        public DateTime system_version_uts { get; set; }
        public int PantheonId { get; set; }
    }
}
