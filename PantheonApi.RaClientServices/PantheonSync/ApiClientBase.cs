using System;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using PantheonApi.Data.Repositories.RcRepositories.Master;

namespace PantheonSync.ApiHttpClient
{
    // HTTP client of this API with an API user's Basic credentials; a refused call gives the default of the response type.
    public abstract class ApiClientBase
    {
        protected string _API_USERNAME;
        protected string _API_PASSWORD;

        // The RC master row of the site (masterSiteId) holds the API user the site calls with.
        protected async Task<TResp> GetData<TReq, TResp>(TReq request, int masterSiteId, int build, int revision, string syncConcept, string action)
        {
            var site = await new RcMasterRepository().GetApiUserAsync(masterSiteId);
            _API_USERNAME = site.api_username;
            _API_PASSWORD = site.api_password;

            return await MakeRequest<TReq, TResp>(request, ConfigurationManager.AppSettings["apiBaseAddress"], $"/api/b{build}/r{revision}/{syncConcept}/{action}", "json", "json");
        }

        protected async Task<TResp> MakeRequest<TReq, TResp>(TReq body, string baseAddress, string url, string requestFormat, string responseFormat)
        {
            using (var client = CreateClient(baseAddress, responseFormat))
            {
                var response = requestFormat == "xml" ? await client.PostAsXmlAsync(url, body) : await client.PostAsJsonAsync(url, body);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsAsync<TResp>() : default(TResp);
            }
        }

        protected async Task<T> MakeGetRequest<T>(string baseAddress, string url, string requestFormat, string responseFormat)
        {
            using (var client = CreateClient(baseAddress, responseFormat))
            {
                var response = await client.GetAsync(url);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsAsync<T>() : default(T);
            }
        }

        private HttpClient CreateClient(string baseAddress, string responseFormat)
        {
            var client = new HttpClient { BaseAddress = new Uri(baseAddress) };
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(_API_USERNAME + ":" + _API_PASSWORD)));
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/" + responseFormat));
            return client;
        }
    }
}
