/*
 * Resolves the calling user from an HTTP Basic Authorization header when constructed. It then
 * supplies that user's data link as the connection string the AppConfig base asks for. The
 * constructor decodes the credentials and looks the user up through the repository. It keeps the
 * user only when the PBKDF2 key derived from the password and stored salt matches.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using PantheonApi.Common;
using PantheonApi.Data.DbModels;
using PantheonApi.Data.Repositories.PantheonRepositories;

namespace PantheonApi.Managers
{
    public class ApiUserConfig : AppConfig
    {
        private readonly DbUser _user;

        public DbUser User
        {
            get { return _user; }
        }

        public ApiUserConfig(IPantheonUserRepository pantheonUserRepository)
        {
            // Substring(6) skips the six-character "Basic " scheme prefix before base64 decoding.
            var decodedString = Encoding.UTF8.GetString(Convert.FromBase64String(
                HttpContext.Current.Request.Headers["Authorization"].Substring(6)));
            // A split count of 2 lets the password itself contain colons, and a header without a
            // colon gives an empty password.
            var credentials = decodedString.Split(new[] { ':' }, 2);
            var username = credentials[0];
            var password = credentials.Length > 1 ? credentials[1] : string.Empty;

            // The lambda returns the repository task unawaited, so the outer result is itself a
            // task and Result is read twice, blocking until the lookup finishes.
            var task = Task.Run(async () => pantheonUserRepository.GetUserByUserName(username));
            DbUser user = task.Result.Result;
            if (user != null && PasswordMatches(user, password))
                _user = user;
        }

        private static bool PasswordMatches(DbUser user, string password)
        {
            if (user.acPasswordSalt == null || user.acPasswordKey == null)
                return false;

            using (var rfc = new Rfc2898DeriveBytes(password, user.acPasswordSalt))
            {
                return rfc.GetBytes(20).SequenceEqual(user.acPasswordKey);
            }
        }

        /// <summary>
        /// _user is set only after a successful match, so this needs an authenticated user.
        /// </summary>
        protected override string GetConnectionString()
        {
            return _user.acDataLink;
        }
    }
}
