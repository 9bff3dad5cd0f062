// Stand-in for the maker's cloud client library, which no registry serves: the client of the cloud
// portal's report API, spoken as HTTP with JSON. stubs/CloudPortal is a server that answers it.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace Brironix.CloudFactory.ClientAPI
{
    public class AnalysisReportClient
    {
        private readonly HttpClient _httpClient;
        private readonly int _siteId;
        private readonly string _username;
        private readonly string _password;

        /// <summary>
        /// The token that Login got from the portal; null until the portal has accepted the
        /// credentials.
        /// </summary>
        public string auth;

        public AnalysisReportClient(string apiBaseAddress, int siteId, string username, string password)
        {
            _httpClient = new HttpClient { BaseAddress = new Uri(apiBaseAddress) };
            _siteId = siteId;
            _username = username;
            _password = password;
        }

        public void Login()
        {
            auth = Send(HttpMethod.Post, "api/login", JsonContent(new { SiteId = _siteId, Username = _username, Password = _password }));
        }

        public AnalyserReportV10Document CreateReport()
        {
            return JsonConvert.DeserializeObject<AnalyserReportV10Document>(Send(HttpMethod.Post, "api/reports", null));
        }

        /// <summary>
        /// Returns the name under which the portal stored the file in the cloud folder.
        /// </summary>
        public string UploadFile(string localPath, string cloudFolder, string documentId)
        {
            string path = $"api/reports/{documentId}/files?folder={Uri.EscapeDataString(cloudFolder)}&name={Uri.EscapeDataString(Path.GetFileName(localPath))}";
            return Send(HttpMethod.Post, path, new ByteArrayContent(File.ReadAllBytes(localPath)));
        }

        public void UpdateReport(AnalyserReportV10Document document)
        {
            Send(HttpMethod.Put, $"api/reports/{document.Id}", JsonContent(document));
        }

        private static HttpContent JsonContent(object value)
        {
            return new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Sends the request with the token, once there is one, and throws when the portal refuses
        /// it.
        /// </summary>
        private string Send(HttpMethod method, string path, HttpContent content)
        {
            var request = new HttpRequestMessage(method, path) { Content = content };
            if (auth != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", auth);
            }
            HttpResponseMessage response = _httpClient.Send(request);
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Result;
        }
    }
}
