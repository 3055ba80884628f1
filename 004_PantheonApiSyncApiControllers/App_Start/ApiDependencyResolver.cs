using System;
using System.Collections.Generic;
using System.Configuration;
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
            {
                var config = new ApiUserConfig(new PantheonUserRepository());
                return new PantheonDataController(new DataManager(new PantheonDataRepository(config.ConnectionString), new PantheonChangeTrackingRepository(config)));
            }
            if (serviceType == typeof(PantheonUserController) || serviceType == typeof(DocTypeTableController) || serviceType == typeof(SubjectContactsController))
                return Activator.CreateInstance(serviceType, new PantheonUserManager(new PantheonUserRepository(new ApiUserConfig(new PantheonUserRepository()).ConnectionString)));
            return null;
        }

        public IEnumerable<object> GetServices(Type serviceType) => new object[0];

        public IDependencyScope BeginScope() => this;

        public void Dispose() { }
    }
}
