/*
 * Checks user credentials and stores new passwords through the user repository. Both use PBKDF2
 * via Rfc2898DeriveBytes with a 20-byte salt and a 20-byte derived key. AuthenticateUser returns a
 * contract carrying only the user name on a match, and null when the user is unknown or the key
 * differs. SetPassword draws a fresh random salt and hands it to the repository with the derived
 * key.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Data.Repositories.PantheonRepositories;
using PantheonApi.RaClientServices;

namespace PantheonApi.Managers
{
    public class UserManager : IUserManager
    {
        private readonly IPantheonUserRepository _userRepository;

        public UserManager(IPantheonUserRepository pantheonUserRepository)
        {
            _userRepository = pantheonUserRepository;
        }

        public async Task<UserContract> AuthenticateUser(string userName, string password)
        {
            var userData = await _userRepository.GetUserByUserName(userName);
            if (userData == null)
                return null;

            // Uspoređivanje unesene lozinke sa unesenom soli u bazu podataka
            using (var rfc = new Rfc2898DeriveBytes(password, userData.acPasswordSalt))
            {
                // The 20 derived bytes must equal the stored key byte for byte; this is the same
                // derivation ApiUserConfig checks against.
                if (!(rfc.GetBytes(20).SequenceEqual(userData.acPasswordKey)))
                    return null;
            }

            var result = new UserContract { UserName = userData.acUserName };

            return result;
        }

        public void SetPassword(string userName, string password)
        {
            // 0x14 is the salt size, so the constructor generates a random 20-byte salt; each call
            // gives a different salt and key for the same password.
            using (var rfc = new Rfc2898DeriveBytes(password, 0x14))
            {
                var salt = rfc.Salt;
                var key = rfc.GetBytes(20);

                _userRepository.SetPaswordForUser(userName, salt, key);
            }
        }
    }
}
