using System.Threading.Tasks;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.ServiceContracts;
using PantheonApi.Managers;

namespace PantheonApi.Services
{
    public class AuthenticationService : IAuthenticationService
    {
        private IUserManager _userManager;

        public AuthenticationService(IUserManager userManager)
        {
            _userManager = userManager;
        }
        
	    public async Task<UserContract> AuthenticateUser(string userName, string password)
        {
            return await _userManager.AuthenticateUser(userName, password);
        }
    }
}
