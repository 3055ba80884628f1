using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using PantheonApi.Data.Repositories.PantheonRepositories;
using PantheonApi.Managers;
using PantheonApi.Services;

namespace PantheonApi.SyncApi.Filters
{
    // Basic credentials of an API user (tPA_SyncUsers), checked by the program's AuthenticationService; 401 otherwise.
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

            var authenticationService = new AuthenticationService(new UserManager(new PantheonUserRepository()));
            return authenticationService.AuthenticateUser(credentials[0], credentials.Length > 1 ? credentials[1] : string.Empty).Result != null;
        }
    }
}
