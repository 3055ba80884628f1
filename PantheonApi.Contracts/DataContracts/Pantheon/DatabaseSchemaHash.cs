/*
 * Pairs a record Id with a schema hash value and a database version string.
 */
namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class DatabaseSchemaHash
    {
        public int Id { get; set; }
        public string SchemaHashValue { get; set; }
        public string DatabaseVersion { get; set; }
    }
}
