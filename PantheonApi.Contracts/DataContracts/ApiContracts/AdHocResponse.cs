/*
 * Response wrapping one AdHocData record: an anQId, an abActive flag, a table name and an acWhere
 * string.
 */
namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class AdHocResponse
    {
        public AdHocData adHoc { get; set; }
    }
    public class AdHocData
    {
        public int anQId { get; set; }

        public bool abActive { get; set; }

        public string acTableName { get; set; }

        public string acWhere { get; set; }
    }
}
