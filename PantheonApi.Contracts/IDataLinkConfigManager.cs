/*
 * Exposes one method returning the central database connection string.
 */
namespace PantheonApi.Contracts
{
    public interface IDataLinkConfigManager
    {
        string GetCentralDbConnectionString();
    }
}
