using System;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;

namespace CRM.Services.Api
{
    public static class ApiCommon
    {
        public static string CachedUrl = string.Empty;
        public static async Task<string> GetUrl(string Key, string url = "http://lb.example:9000/")
        {
            try
            {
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

                        var ip_tmp = String.Format("{0}", JsonConvert.DeserializeObject<string>(response.Content.ReadAsStringAsync().Result));
                        if (!string.IsNullOrEmpty(ip_tmp))
                        {
                            CachedUrl = String.Format("http://{0}/", ip_tmp);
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
