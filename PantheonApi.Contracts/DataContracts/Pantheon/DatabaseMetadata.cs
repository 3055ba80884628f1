/*
 * Holds a database's numeric Id and its Name.
 */
namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class DatabaseMetadata
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
