using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.Http.Dependencies;
using PantheonApi.Data.Repositories.PantheonRepositories;
using PantheonApi.Managers;
using PantheonApi.Managers.Pantheon;
using PantheonApi.SyncApi.Controllers;

namespace PantheonApi.SyncApi
{
    // Builds, per request, the controllers whose constructors take managers: the device's data, users, document types and contacts
    // come from the Pantheon database of the Basic-authenticated API user (ApiUserConfig), its sync configuration from the central one.
    // Null for every other type, which Web API then creates itself.
    public class ApiDependencyResolver : IDependencyResolver
    {
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(SynchronizationConfigurationController))
                return new SynchronizationConfigurationController(new SyncConfigurationManager(new SynchronizationConfigurationRepository(
                    ConfigurationManager.ConnectionStrings[" telbevia - CentralDBConnection"].ConnectionString)));
            if (serviceType == typeof(PantheonDataController))
                return new PantheonDataController(_forApiUser(config => new DataManager(new PantheonDataRepository(config.ConnectionString), new PantheonChangeTrackingRepository(config))));
            if (serviceType == typeof(PantheonUserController) || serviceType == typeof(DocTypeTableController) || serviceType == typeof(SubjectContactsController))
                return Activator.CreateInstance(serviceType, new object[] { _forApiUser(config => new PantheonUserManager(new PantheonUserRepository(config.ConnectionString))) });
            return null;
        }

        // A manager over the API user's Pantheon db; none without a valid user, whom the controller's authentication filter then refuses.
        private static T _forApiUser<T>(Func<ApiUserConfig, T> create) where T : class
        {
            var config = HttpContext.Current.Request.Headers["Authorization"] == null ? null : new ApiUserConfig(new PantheonUserRepository());
            return config?.User == null ? null : create(config);
        }

        public IEnumerable<object> GetServices(Type serviceType) => new object[0];

        public IDependencyScope BeginScope() => this;

        public void Dispose() { }
    }
}
