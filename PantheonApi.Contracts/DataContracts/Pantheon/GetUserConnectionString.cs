/*
 * Holds one user's connection settings: data source, initial catalog, user id and password, a
 * persist-security flag, a DataLink string, and a password salt and key as byte arrays.
 */
namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class GetUserConnectionString 
    {
        public string Username { get; set; }

        public string DataLink { get; set; }

        public string DataSource { get; set; }

        public string InitialCatalog { get; set; }

        public bool PersistSecurityInfo { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public byte[] PasswordSalt { get; set; }

        public byte[] PasswordKey { get; set; }
    }
}
