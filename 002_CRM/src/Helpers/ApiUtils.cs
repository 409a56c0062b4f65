using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace CRM.Helpers
{
    public partial class ApiUtils
    {
        /// <summary>
        /// A request to the back-end's API: as CreateWebRequestMessage, asking for JSON back.
        /// </summary>
        public static HttpRequestMessage CreateWebApiRequestMessage(string baseUrl, string url, object content, HttpMethod method)
        {
            var request = CreateWebRequestMessage(baseUrl, url, content, method);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return request;
        }

        /// <summary>
        /// Joins base and path with exactly one slash, as ApiClient.GetUrl does; a non-null
        /// content goes as the JSON body.
        /// </summary>
        public static HttpRequestMessage CreateWebRequestMessage(string baseUrl, string url, object content, HttpMethod method)
        {
            var request = new HttpRequestMessage(method, (baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/") + url.TrimStart('/'));
            if (content != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
            }
            return request;
        }
    }
}
