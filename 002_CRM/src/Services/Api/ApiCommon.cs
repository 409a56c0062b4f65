/*
 * Resolves the base address that API callers append their paths to. GetUrl tries the CRM_SERVER
 * setting, then the process-wide CachedUrl, then asks a host-request endpoint for a host name and
 * caches the answer. Every failure path returns null, so callers fall back to their own default.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;

namespace CRM.Services.Api
{
    public static class ApiCommon
    {
        /// <summary>
        /// Shared by every caller of GetUrl and not keyed by Key or url, so once a host is cached,
        /// all later calls get it whatever they pass.
        /// </summary>
        public static string CachedUrl = string.Empty;

        /// <summary>
        /// The back-end's address from the CRM_SERVER setting, ending in a slash; null when unset.
        /// When set it comes before the host request and every built-in host name.
        /// </summary>
        public static string Server() => string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CRM_SERVER")) ? null : Environment.GetEnvironmentVariable("CRM_SERVER").TrimEnd('/') + "/";

        public static async Task<string> GetUrl(string Key, string url = "http://lb.example:9000/")
        {
            try
            {
                // The setting is read again on every call, so setting it later overrides even a
                // host that is already cached.
                if (Server() != null) return Server();

                if (!string.IsNullOrEmpty(CachedUrl))
                {
                    return CachedUrl;
                }

                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(3);

                    client.BaseAddress = new Uri(url);
                    HttpResponseMessage response;
                    var url_suffix = String.Format("/api/HostRequest?appKey={0}", Key);
                    var request = new HttpRequestMessage(HttpMethod.Get, url_suffix);
                    request.Headers.Add("Accept", "application/json");
                    response = await client.SendAsync(request);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK ||
                        response.StatusCode == System.Net.HttpStatusCode.NoContent)
                    {

                        // The body is read as a JSON string holding a bare host, which gets a
                        // scheme and a trailing slash. A JSON null or empty value leaves host
                        // empty, so null is returned and nothing is cached.
                        var host = String.Format("{0}", JsonConvert.DeserializeObject<string>(response.Content.ReadAsStringAsync().Result));
                        if (!string.IsNullOrEmpty(host))
                        {
                            CachedUrl = String.Format("http://{0}/", host);
                            return CachedUrl;
                        }
                        else
                            return null;
                    }
                    else
                        return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
