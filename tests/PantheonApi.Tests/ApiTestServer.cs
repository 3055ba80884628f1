using System;
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Http;
using Encryption;
using PantheonApi.SyncApi;
using PantheonApi.SyncApi.Utils.PasswordEncryption;
using Xunit;

namespace PantheonApi.Tests
{
    // The program's Web API (WebApiConfig.Register) in an in-memory HttpServer over fresh test databases, with a client that
    // sends the Basic credentials of an API user put in Pantheon.tPA_SyncUsers, and the encrypted DataLink of the test Pantheon db.
    public sealed class ApiTestServer : IDisposable
    {
        public const string PantheonConnectionString = "Data Source=localhost;Initial Catalog=Pantheon;User ID=sa;Password=sa";

        private readonly HttpServer _server;

        public ApiTestServer()
        {
            var password = PasswordEncrypt.Generate("Api#1");
            Databases.Execute("Pantheon", $"INSERT INTO tPA_SyncUsers (acUserName, acPasswordSalt, acPasswordKey, acDataLink) VALUES ('rc', X'{AccountTests.Hex(password.Salt)}', X'{AccountTests.Hex(password.Key)}', '{PantheonConnectionString}')");
            var config = new HttpConfiguration { IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always };
            WebApiConfig.Register(config);
            _server = new HttpServer(config);
            Client = new HttpClient(_server) { BaseAddress = new Uri("http://localhost/") };
            Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("rc:Api#1")));
            // ApiUserConfig reads the same header through HttpContext.Current, which an in-memory server does not set.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            var headers = HttpContext.Current.Request.Headers;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(headers, false);
            headers["Authorization"] = Client.DefaultRequestHeaders.Authorization.ToString();
        }

        public TestDatabases Databases { get; } = new TestDatabases();

        public string DataLink { get; } = PantheonEncryptor.GenerateEncryptor().Encrypt(PantheonConnectionString);

        public HttpClient Client { get; }

        // POSTs body as JSON and reads the answer as T, failing on a status other than 2xx.
        public T Post<T>(string url, object body)
        {
            var response = Client.PostAsJsonAsync(url, body).Result;
            Assert.True(response.IsSuccessStatusCode, response.Content.ReadAsStringAsync().Result);
            return response.Content.ReadAsAsync<T>().Result;
        }

        public void Dispose()
        {
            Client.Dispose();
            _server.Dispose();
            Databases.Dispose();
        }
    }
}
