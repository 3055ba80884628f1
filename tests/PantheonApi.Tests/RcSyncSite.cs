using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using PantheonApi.Data.DbModels.RC.Master;
using PantheonApi.Data.Repositories.RcRepositories;
using PantheonApi.Data.Repositories.RcRepositories.Master;
using PantheonApi.RaClientServices;

namespace PantheonApi.Tests
{
    // An RC site for the sync processors: the program's Web API (ApiTestServer) behind a loopback listener at the appSetting
    // apiBaseAddress, where RcApiClient calls, and the site's RC master row with the API user it calls with.
    public sealed class RcSyncSite : IDisposable
    {
        public const string Rc = "Data Source=localhost;Initial Catalog=RC;User ID=sa;Password=sa";
        public const int MasterSiteId = 7, LocalSiteId = 1;
        public static readonly DateTime LastSync = new DateTime(2026, 1, 1), Now = new DateTime(2026, 3, 1);

        private readonly HttpListener _listener = new HttpListener();

        public RcSyncSite()
        {
            Api.Databases.Execute("RcMaster", $"INSERT INTO vRA_LastSyncStatus (site_id, build, revision, api_username, api_password) VALUES ({MasterSiteId}, 170000, 0, 'rc', 'Api#1')");
            _listener.Prefixes.Add(ConfigurationManager.AppSettings["apiBaseAddress"] + "/");
            _listener.Start();
            Task.Run(ForwardAsync);
        }

        public ApiTestServer Api { get; } = new ApiTestServer();

        public vRA_LastSyncStatus LastSyncStatus { get; } = new vRA_LastSyncStatus { site_id = MasterSiteId, build = 170000, revision = 0 };

        public RcMasterRepository Master { get; } = new RcMasterRepository();

        public RcApiClient Client { get; } = new RcApiClient();

        public RcDataMappingRepository Mapping { get; } = new RcDataMappingRepository(Rc, LocalSiteId, MasterSiteId);

        public object Rows(string database, string sql) => Api.Databases.Execute(database, sql);

        private async Task ForwardAsync()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url.PathAndQuery);
                request.Headers.Authorization = AuthenticationHeaderValue.Parse(context.Request.Headers["Authorization"]);
                request.Headers.Accept.ParseAdd(context.Request.Headers["Accept"]);
                if (context.Request.HasEntityBody)
                {
                    request.Content = new StreamContent(context.Request.InputStream);
                    request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(context.Request.ContentType);
                }

                var response = await Api.Client.SendAsync(request);
                context.Response.StatusCode = (int)response.StatusCode;
                context.Response.ContentType = response.Content.Headers.ContentType?.ToString();
                await response.Content.CopyToAsync(context.Response.OutputStream);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
            Api.Dispose();
        }
    }
}
