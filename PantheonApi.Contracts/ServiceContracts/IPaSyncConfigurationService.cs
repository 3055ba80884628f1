namespace PantheonApi.Contracts.ServiceContracts
{
    public interface IPaSyncConfigurationService
    {
    }
}
