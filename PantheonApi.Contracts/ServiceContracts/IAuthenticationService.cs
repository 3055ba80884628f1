/*
 * Exposes one WCF operation that takes a user name and a password and asynchronously returns a
 * UserContract.
 */
using System.ServiceModel;
using System.Threading.Tasks;
using PantheonApi.Contracts.DataContracts;

namespace PantheonApi.Contracts.ServiceContracts
{
    [ServiceContract]
    public interface IAuthenticationService
    {
        [OperationContract]
        Task<UserContract> AuthenticateUser(string userName, string password);
    }
}
