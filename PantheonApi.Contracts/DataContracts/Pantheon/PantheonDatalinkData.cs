/*
 * Describes one database link by Id: server, database name, user name and password, and whether
 * synchronization is enabled for it.
 */
namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class PantheonDatalinkData : BaseManagerResponse
    {
        public int Id { get; set; }

        public string DatabaseName { get; set; }

        public string DatabaseUserName { get; set; }

        public string DatabaseServer { get; set; }

        public string DatabaseUserPassword { get; set; }

        public bool IsSyncEnabled { get; set; }
    }
}
