/*
 * Empty base class; GetDataRequest derives from it but gains no members.
 */
namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class DataLinkRequestBase
    {
    }
}
