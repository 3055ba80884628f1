using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using PantheonApi.Data.Repositories.PantheonRepositories;
using PantheonApi.SyncApi.Controllers;
using PantheonApi.SyncApi.Filters;
using PantheonApi.SyncApi.Utils.PasswordEncryption;
using PantheonApi.SyncApi.ViewModels;
using Xunit;

namespace PantheonApi.Tests
{
    public class AccountTests
    {
        internal static string SeededManager = "admin", SeededPassword = "Admin#2026";

        internal static T WithContext<T>(T controller, string user = null) where T : Controller
        {
            var context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            if (user != null)
                context.User = new GenericPrincipal(new GenericIdentity(user), new string[0]);
            HttpContext.Current = context;
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(context), new RouteData(), controller);
            return controller;
        }

        [Fact]
        public void Login_GivesTheSeededManagerATicketWithRolesAndRefusesAWrongPassword()
        {
            using (new TestDatabases())
            {
                var wrong = WithContext(new AccountController()).Login(new LoginViewModel { Username = SeededManager, Password = "nope" });
                var view = Assert.IsType<ViewResult>(wrong);
                Assert.Contains("Invalid username or password", view.ViewData.ModelState[""].Errors.Select(e => e.ErrorMessage));

                var controller = WithContext(new AccountController());
                var result = controller.Login(new LoginViewModel { Username = SeededManager, Password = SeededPassword });
                Assert.Equal("Home", Assert.IsType<RedirectToRouteResult>(result).RouteValues["controller"]);
                var cookies = controller.Response.Cookies;
                var ticket = FormsAuthentication.Decrypt(cookies[cookies.Count - 1].Value);
                Assert.Equal(new[] { "Administrator", "Datalab" }, ticket.UserData.Split(',').OrderBy(r => r));
            }
        }

        [Fact]
        public void RegisterNewUser_AddsAnAdministratorWhoCanLogInAndRefusesADuplicate()
        {
            using (new TestDatabases())
            {
                var model = new NewUserViewModel { Username = "second", Password = "Second#1", FirstName = "Ana", LastName = "Novak" };
                Assert.IsType<RedirectToRouteResult>(WithContext(new AccountController(), SeededManager).RegisterNewUser(model));

                var repository = new ManagerUsersRepository();
                var user = repository.GetUserByUsername("second");
                Assert.Equal(new[] { "Administrator" }, repository.GetRolesByUserId(user.anQId).Select(r => r.acRoleName));
                Assert.IsType<RedirectToRouteResult>(WithContext(new AccountController()).Login(new LoginViewModel { Username = "second", Password = "Second#1" }));

                var duplicate = WithContext(new AccountController(), SeededManager);
                Assert.IsType<ViewResult>(duplicate.RegisterNewUser(model));
                Assert.True(duplicate.ModelState.ContainsKey("UsernameExist"));
            }
        }

        [Fact]
        public void ChangePassword_ReplacesTheKeyOnlyWhenTheCurrentPasswordIsRight()
        {
            using (new TestDatabases())
            {
                var refused = WithContext(new AccountController(), SeededManager);
                Assert.IsType<ViewResult>(refused.ChangePassword(new SyncApi.Models.ChangePasswordViewModel { OldPassword = "wrong", NewPassword = "New#2026" }));
                Assert.Equal("Current password is not correct.", refused.TempData["ChangePassword"]);

                var controller = WithContext(new AccountController(), SeededManager);
                Assert.IsType<RedirectToRouteResult>(controller.ChangePassword(new SyncApi.Models.ChangePasswordViewModel { OldPassword = SeededPassword, NewPassword = "New#2026" }));
                var user = new ManagerUsersRepository().GetUserByUsername(SeededManager);
                Assert.True(PasswordEncrypt.IsValidPassword("New#2026", user.acPasswordSalt, user.acPasswordKey));
                Assert.False(PasswordEncrypt.IsValidPassword(SeededPassword, user.acPasswordSalt, user.acPasswordKey));
            }
        }

        [Fact]
        public void AuthenticationFilter_AcceptsAnApiUserAndRefusesWrongOrMissingCredentials()
        {
            using (var databases = new TestDatabases())
            {
                var password = PasswordEncrypt.Generate("Api#1");
                databases.Execute("Pantheon", $"INSERT INTO tPA_SyncUsers (acUserName, acPasswordSalt, acPasswordKey, acDataLink) VALUES ('rc', X'{Hex(password.Salt)}', X'{Hex(password.Key)}', 'x')");

                Assert.Null(Authorize("rc:Api#1"));
                Assert.Equal(HttpStatusCode.Unauthorized, Authorize("rc:wrong").StatusCode);
                Assert.Equal(HttpStatusCode.Unauthorized, Authorize(null).StatusCode);
            }
        }

        internal static string Hex(byte[] bytes) => string.Concat(bytes.Select(b => b.ToString("X2")));

        internal static HttpResponseMessage Authorize(string credentials)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "http://localhost/api/b1/r1/PaymentMethods/Get");
            request.SetConfiguration(new System.Web.Http.HttpConfiguration());
            if (credentials != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
            var context = new HttpActionContext(new HttpControllerContext { Request = request }, new ReflectedHttpActionDescriptor());
            new PantheonApiAuthenticationFilterAttribute().OnAuthorization(context);
            return context.Response;
        }
    }
}
