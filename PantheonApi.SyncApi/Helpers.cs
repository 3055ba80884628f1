using System.Web;
using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.Data.Repositories.PantheonRepositories;

namespace PantheonApi.SyncApi
{
    public static class Helpers
    {
        public static tPA_SyncManagerUsers GetLoggedUser()
        {
            return new ManagerUsersRepository().GetUserByUsername(HttpContext.Current.User.Identity.Name);
        }
    }
}
