/*
 * Authenticates a user by name and password, returning a UserContract, and sets passwords.
 */
using System.Threading.Tasks;
using PantheonApi.Contracts.DataContracts;

namespace PantheonApi.Managers
{
    public interface IUserManager
    {
        Task<UserContract> AuthenticateUser(string userName, string password);
        void SetPassword(string userName, string password);
    }
}
