/*
 * Handles sign-in, sign-out, user registration and password changes for sync manager users, backed
 * by a repository of users and roles. Login checks the posted password against the stored salt and
 * key, then issues a forms-authentication cookie whose ticket carries the user's role names.
 * Registration, limited to the Datalab role, stores a new user with a freshly generated salt and
 * key and then assigns it the Administrator role. The repository's write methods signal failure by
 * returning a non-blank message, so a null, empty or whitespace result counts as success
 * throughout.
 */
namespace PantheonApi.SyncApi.Controllers
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Security;
    using PantheonApi.Data.DbModels.Pantheon;
    using PantheonApi.SyncApi.Enumerations;
    using PantheonApi.Contracts.DataContracts.Pantheon;
    using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
    using Utils.PasswordEncryption;
    using ViewModels;

    public class AccountController : Controller
    {
        private readonly IManagerUsersRepository _managerUsersRepository;

        /// <summary>
        /// Takes the repository from the caller, so a different implementation can be supplied in
        /// place of the concrete one.
        /// </summary>
        public AccountController(IManagerUsersRepository managerUsersRepository)
        {
            _managerUsersRepository = managerUsersRepository;
        }

        /// <summary>
        /// Used when nothing supplies a repository; it builds the concrete ManagerUsersRepository
        /// itself.
        /// </summary>
        public AccountController()
        {
            _managerUsersRepository = new Data.Repositories.PantheonRepositories.ManagerUsersRepository();
        }

        [AllowAnonymous]
        public ActionResult Login()
        {
            if (IsAuthenticated)
            {
                return RedirectToAction("Index", "Home");
            }

            return View();
        }

        [AllowAnonymous]
        [HttpPost]
        public ActionResult Login(LoginViewModel model)
        {
            // An already signed-in user is sent straight to Home without the form being checked.
            if (!IsAuthenticated)
            {
                if (ModelState.IsValid)
                {
                    var username = model.Username;

                    var user = _managerUsersRepository.GetUserByUsername(username);

                    // An unknown username and a wrong password give the same message, so the form
                    // does not reveal which one failed.
                    if (user != null)
                    {
                        if (PasswordEncrypt.IsValidPassword(model.Password, user.acPasswordSalt, user.acPasswordKey))
                        {
                            // Role names are collected first so they can travel inside the ticket,
                            // e.g. roles Datalab and Administrator become the user data
                            // "Datalab,Administrator".
                            var roles = _managerUsersRepository.GetRolesByUserId(user.anQId).Select(s => s.acRoleName).ToArray();

                            FormsAuthentication.SetAuthCookie(username, false);

                            // Version 1, issued now and expiring one month later, non-persistent,
                            // with the joined role names as user data.
                            var authTicket = new FormsAuthenticationTicket(
                                              1,
                                              username,
                                              DateTime.Now,
                                              DateTime.Now.AddMonths(1),
                                              false,
                                              string.Join(",", roles)
                                              );

                            var encTicket = FormsAuthentication.Encrypt(authTicket);
                            // The cookie uses the configured forms cookie name, the same name
                            // SetAuthCookie uses, so this cookie carries the ticket with the
                            // roles.
                            var authCookie = new HttpCookie(FormsAuthentication.FormsCookieName, encTicket);

                            HttpContext.Response.Cookies.Add(authCookie);

                            return RedirectToAction("Index", "Home");
                        }

                        ModelState.AddModelError("", "Invalid username or password");
                        return View(model);
                    }

                    ModelState.AddModelError("", "Invalid username or password");
                    return View(model);
                }
            }
            else
            {
                return RedirectToAction("Index", "Home");
            }

            // Reached only when an unauthenticated post fails model validation, so the form is
            // shown again with its errors.
            return View(model);
        }

        [Authorize(Roles = "Datalab")]
        public ActionResult RegisterNewUser()
        {
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "Datalab")]
        public ActionResult RegisterNewUser(NewUserViewModel userViewModel)
        {
            string result = string.Empty;

            if (ModelState.IsValid)
            {
                // Usernames must be unique; an existing match is reported against the
                // "UsernameExist" key instead of inserting.
                if (IsUserExist(userViewModel.Username))
                {
                    ModelState.AddModelError("UsernameExist", "User with this username already exist.");
                    return View(userViewModel);
                }
                else
                {
                    // A new salt and key are derived from the plain password; only these are
                    // stored, never the password itself.
                    var passwordData = PasswordEncrypt.Generate(userViewModel.Password);
                    var user = new tPA_SyncManagerUsers
                    {
                        acUsername = userViewModel.Username,
                        acFirstName = userViewModel.FirstName,
                        acLastName = userViewModel.LastName,
                        acPasswordKey = passwordData.Key,
                        acPasswordSalt = passwordData.Salt
                    };

                    result = _managerUsersRepository.InsertNewUser(user);

                    // Role assignment runs only after a successful insert; the user is read back
                    // by username to obtain its generated anQId.
                    if (string.IsNullOrWhiteSpace(result))
                    {
                        var manUser = _managerUsersRepository.GetUserByUsername(userViewModel.Username);
                        // The role is looked up by the enum member's name, so that name must match
                        // a stored role name.
                        var role = _managerUsersRepository.GetRoleByName(UserRoles.Administrator.ToString());

                        if (role != null)
                        {
                            result = _managerUsersRepository.AssignRoleToUser(manUser.anQId, role.anQId);
                        }
                        else
                        {
                            // In this case the user stays inserted but has no role, and this
                            // message is shown on the form.
                            result = "Role is null.";
                        }
                    }

                    // Any message from the insert, the role assignment or the missing role is
                    // passed to the view through TempData.
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        TempData["Create-User"] = result;
                        return View(userViewModel);
                    }

                    return RedirectToAction("Index", "Home");
                }
            }

            return View(userViewModel);
        }

        [Authorize(Roles = "Datalab, Administrator")]
        public ActionResult ChangePassword()
        {
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "Datalab, Administrator")]
        public ActionResult ChangePassword(Models.ChangePasswordViewModel viewModel)
        {
            if (ModelState.IsValid)
            {
                var user = Helpers.GetLoggedUser();
                
                // The current password must verify against the signed-in user's stored salt and
                // key before anything is changed.
                if (PasswordEncrypt.IsValidPassword(viewModel.OldPassword, user.acPasswordSalt, user.acPasswordKey))
                {
                    var passwordData = PasswordEncrypt.Generate(viewModel.NewPassword);
                    // Only the id and the newly generated key and salt are filled in; a fresh salt
                    // is produced on every change.
                    var userData = new tPA_SyncManagerUsers
                    {
                        anQId = user.anQId,
                        acPasswordKey = passwordData.Key,
                        acPasswordSalt = passwordData.Salt
                    };

                    var result = _managerUsersRepository.ChangePassword(userData);

                    if (string.IsNullOrWhiteSpace(result))
                    {
                        return RedirectToAction("Index", "Home");
                    }
                    else
                    {
                        TempData["ChangePassword"] = result;
                        return View(viewModel);
                    }
                }
                else
                {
                    TempData["ChangePassword"] = "Current password is not correct.";
                    return View(viewModel);
                }
            }

            return View(viewModel);
        }

        /// <summary>
        /// Clears the forms-authentication cookie and returns to the login page.
        /// </summary>
        public ActionResult LogOff()
        {
            FormsAuthentication.SignOut();
            return RedirectToAction("Login", "Account");
        }

        private bool IsUserExist(string username)
        {
            var user = _managerUsersRepository.GetUserByUsername(username);

            if (user != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null user or identity counts as not authenticated rather than throwing.
        /// </summary>
        public bool IsAuthenticated => HttpContext.User?.Identity?.IsAuthenticated == true;
    }
}
