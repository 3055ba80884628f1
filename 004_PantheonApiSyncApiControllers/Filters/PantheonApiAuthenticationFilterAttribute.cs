using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using PantheonApi.Data.Repositories.PantheonRepositories;
using PantheonApi.SyncApi.Utils.PasswordEncryption;

namespace PantheonApi.SyncApi.Filters
{
    // Basic credentials of an API user (tPA_SyncUsers), checked as ApiUserConfig checks them; 401 otherwise.
    public class PantheonApiAuthenticationFilterAttribute : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (!IsAuthorized(actionContext.Request.Headers.Authorization?.Parameter))
            {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
                actionContext.Response.Headers.Add("WWW-Authenticate", "Basic realm=\"PantheonApi\"");
            }
        }

        private static bool IsAuthorized(string parameter)
        {
            if (string.IsNullOrEmpty(parameter))
                return false;

            string[] credentials;
            try
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(parameter)).Split(new[] { ':' }, 2);
            }
            catch (FormatException)
            {
                return false;
            }

            var user = new PantheonUserRepository().GetUserByUserName(credentials[0]).Result;
            return user != null && PasswordEncrypt.IsValidPassword(credentials.Length > 1 ? credentials[1] : string.Empty, user.acPasswordSalt, user.acPasswordKey);
        }
    }
}
