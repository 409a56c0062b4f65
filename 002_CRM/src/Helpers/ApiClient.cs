/*
 * Sends HTTP requests and wraps every outcome, including network errors and cancellation, in a
 * result object instead of throwing. Each request goes through the private SendAsync. It appends
 * the query string built from QueryStringValues, creates a fresh handler and HttpClient, and
 * copies status, headers and body into an ApiContentResult. The generic overloads pass that result
 * to ApiResult<T>, which deserializes or casts the body. Query parameters live on the instance and
 * go out with every later request, starting with the device fields the constructor adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using CRM.CrossDevice;

namespace CRM.Helpers
{
    public class ApiClient
    {
        /// <summary>
        /// Read by both SendAsync and GetUrl; entries persist, so a parameter added for one request
        /// is also sent with every later one.
        /// </summary>
        public Dictionary<string, string> QueryStringValues { get; set; }
        public ApiClient()
        {
            QueryStringValues = new Dictionary<string, string>();

            // Seeds every request from this instance with the platform, OS, device and app fields
            // from CrossDeviceInfo.
            AddUrlParameter("Platform", CrossDeviceInfo.Current.Platform);
            AddUrlParameter("OSVersion", CrossDeviceInfo.Current.Version);
            AddUrlParameter("DeviceId", CrossDeviceInfo.Current.Id);
            AddUrlParameter("AppPackage", CrossDeviceInfo.Current.PackageName);
            AddUrlParameter("AppVersion", CrossDeviceInfo.Current.AppVersion);
        }

        /// <summary>
        /// A DateTime becomes text in the form yyyy-MM-dd HH:mm:ss (24-hour, no zone), a null value
        /// is stored as an empty string, and a repeated key overwrites the earlier value. Always
        /// returns true.
        /// </summary>
        public bool AddUrlParameter(string key, object value)
        {
            if (value != null && value.GetType() == typeof(DateTime))
            {
                value = string.Format("{0:yyyy-MM-dd HH:mm:ss}", value); 
            }
            if (QueryStringValues.ContainsKey(key))
            {
                QueryStringValues[key] = string.Format("{0}", value);
            }
            else
            {
                QueryStringValues.Add(key, string.Format("{0}", value));
            }
            return true;
        }

        /// <summary>
        /// api chooses between JSON deserialization and a direct cast when ApiResult&lt;T&gt; fills
        /// Data.
        /// </summary>
        private async Task<ApiResult<T>> SendAsync<T>(string baseUrl, string url, object content, HttpMethod method, CancellationToken cancellationToken, bool api = true)
        {
            return new ApiResult<T>(await SendAsync(baseUrl, url, content, method, cancellationToken, api), api);
        }

        private async Task<ApiContentResult> SendAsync(string baseUrl, string url, object content, HttpMethod method, CancellationToken cancellationToken, bool api = true)
        {
            ApiContentResult result = new ApiContentResult();
            // Every request gets its own handler and client, disposed afterwards, limited to TLS
            // 1.2 and 1.3, with gzip and deflate decompression where the platform supports it.
            using (HttpClientHandler handler = new HttpClientHandler())
            {
                handler.SslProtocols = System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls13;
                if (handler.SupportsAutomaticDecompression)
                {
                    handler.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
                }
                using (HttpClient client = new HttpClient(handler))
                {
                    var queryString = ApiUtils.PrepareQueryString(QueryStringValues);
                    // The query string follows a ?, so url items with Platform=X gives
                    // items?Platform=X; an empty dictionary leaves url unchanged.
                    var url2 = string.Format("{0}{1}", url, string.IsNullOrEmpty(queryString) ? string.Empty : "?" + queryString);
                    // api picks which ApiUtils builder combines baseUrl, the path and content into
                    // the request.
                    var requestMessage = api ? ApiUtils.CreateWebApiRequestMessage(baseUrl, url2, content, method) : ApiUtils.CreateWebRequestMessage(baseUrl, url2, content, method);
                    try
                    {
                        using (HttpResponseMessage response = await client.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                        {
                            string responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            result.Content = responseString;
                            result.IsSuccessStatusCode = response.IsSuccessStatusCode;
                            result.StatusCode = response.StatusCode;
                            result.Headers = response.Headers;
                            result.ReasonPhrase = response.ReasonPhrase;
                            // Success is stricter than IsSuccessStatusCode: a 201 or 204 sets
                            // IsSuccessStatusCode true but Success false.
                            result.Success = IsResponseCodeValid(response);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Any OperationCanceledException, including a TaskCanceledException from
                        // HttpClient, ends here; no response fields are filled.
                        result.Cancelled = true;
                        result.Success = false;
                        result.Error = "Request cancelled by the user";
                    }
                    catch (AggregateException aggregateException)
                    {
                        result.Success = false;
                        StringBuilder exceptions = new StringBuilder();
                        foreach (var ex in aggregateException.InnerExceptions)
                        {
                            exceptions.AppendLine(ex.Message);
                        }
                        result.Error = exceptions.ToString();
                    }
                    catch (Exception ex)
                    {
                        result.Success = false;
                        // A name resolution failure gets a friendlier message; any other exception
                        // keeps its own text.
                        result.Error = ex.Message.Contains("NameResolutionFailure") ? "Check your server address and internet connection" : ex.Message;
                        // Checked last, so when the device reports no connection this message
                        // replaces either of the above.
                        if (!CrossConnectivity.Current.IsConnected) result.Error = "Check your internet connection!";
                    }
                }
            }

            return result;
        }
        private bool IsResponseCodeValid(HttpResponseMessage response)
        {
            // Only exactly 200 passes; the rest of the 2xx range leaves Success false.
            return (int)response.StatusCode == 200;
        }
        public async Task<ApiContentResult> GetAsync(string baseUrl, string url, CancellationToken cancellationToken, bool api = true)
        {
            return await SendAsync(baseUrl, url, null, HttpMethod.Get, cancellationToken, api).ConfigureAwait(false);
        }
        public async Task<ApiResult<T>> GetAsync<T>(string baseUrl, string url, bool api = true)
        {
            // A new CancellationToken can never be cancelled, so these overloads cannot be stopped
            // by the caller.
            return await SendAsync<T>(baseUrl, url, null, HttpMethod.Get, new CancellationToken(), api).ConfigureAwait(false);
        }
        /// <summary>
        /// Builds the full address without sending anything, with exactly one slash at the join:
        /// baseUrl host/api and url /items give host/api/items followed by the query string.
        /// </summary>
        public async Task<string> GetUrl(string baseUrl, string url)
        {
            string queryString = ApiUtils.PrepareQueryString(QueryStringValues);
            var url2 = string.Format("{0}{1}", url, string.IsNullOrEmpty(queryString) ? string.Empty : "?" + queryString);
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            if (url2.StartsWith("/"))
            {
                url2 = url2.TrimStart('/');
            }

            return await Task.FromResult(string.Format("{0}{1}", baseUrl, url2));
        }
        public async Task<ApiContentResult> DeleteAsync(string baseUrl, string url, object content, CancellationToken cancellationToken, bool api = true)
        {
            return await SendAsync(baseUrl, url, content, HttpMethod.Delete, cancellationToken, api).ConfigureAwait(false);
        }
        public async Task<ApiContentResult> DeleteAsync(string baseUrl, string url, CancellationToken cancellationToken, bool api = true)
        {
            return await DeleteAsync(baseUrl, url, null, cancellationToken, api).ConfigureAwait(false);
        }
        public async Task<ApiContentResult> PutAsync(string baseUrl, string url, object content, CancellationToken cancellationToken, bool api = true)
        {
            return await SendAsync(baseUrl, url, content, HttpMethod.Put, cancellationToken, api).ConfigureAwait(false);
        }
        public async Task<ApiContentResult> PostAsync(string baseUrl, string url, object content, CancellationToken cancellationToken, bool api = true)
        {
            return await SendAsync(baseUrl, url, content, HttpMethod.Post, cancellationToken, api).ConfigureAwait(false);
        }
        public async Task<ApiResult<T>> PostAsync<T>(string baseUrl, string url, object content)
        {
            return await SendAsync<T>(baseUrl, url, content, HttpMethod.Post, new CancellationToken()).ConfigureAwait(false);
        }
        public async Task<ApiResult<T>> PostAsync<T>(string baseUrl, string url)
        {
            return await SendAsync<T>(baseUrl, url, null, HttpMethod.Post, new CancellationToken()).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Setters are internal, so only this assembly fills these results. When no response arrived,
    /// the HTTP fields keep their defaults and only Success, Cancelled and Error are meaningful.
    /// </summary>
    public class BaseApiResult
    {
        public bool IsSuccessStatusCode { get; internal set; }
        public HttpStatusCode StatusCode { get; internal set; }
        public HttpResponseHeaders Headers { get; internal set; }
        public string ReasonPhrase { get; internal set; }
        public bool Success { get; internal set; }
        public bool Cancelled { get; internal set; }
        public string Error { get; internal set; }

    }

    public class ApiContentResult: BaseApiResult
    {
        public string Content { get; internal set; }
    }

    public class ApiResult<T>: ApiContentResult
    {
        public ApiResult()
        {
            
        }
        /// <summary>
        /// Copies every field, then fills Data. A successful api call deserializes Content as JSON,
        /// a non-api call casts Content to T, and a failed api call leaves Data at default(T).
        /// </summary>
        public ApiResult(ApiContentResult response, bool api = true)
        {
            Success = response.Success;
            Cancelled = response.Cancelled;
            Error = response.Error;
            Content = response.Content;
            IsSuccessStatusCode = response.IsSuccessStatusCode;
            StatusCode = response.StatusCode;
            Headers = response.Headers;
            ReasonPhrase = response.ReasonPhrase;
            if(Success & api)
            {
                Data = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(response.Content);
            }
            else if(!api)
            {
                // Content is a string, so T must be string or a type such as object that a string
                // casts to, or the cast throws. This branch runs even when the request failed.
                Data = Cast<T>(response.Content);
            }
        }

        public U Cast<U>(object value)
        {
            return (U)value;
        }
        public T Data { get; set; }
    }
    /// <summary>
    /// Utils
    /// </summary>
    public partial class ApiUtils
    {
        /// <summary>
        /// Prepare query string from paramaters.
        /// </summary>
        public static string PrepareQueryString(Dictionary<string, string> values)
        {
            // Keys are written as they are while values are URL-encoded, so A = "x y" and B = "1"
            // give A=x+y&B=1 in the dictionary's enumeration order. Null or empty input gives an
            // empty string.
            if (values == null || values.Count == 0) return string.Empty;
            IEnumerable<string> valueStrings =
                from item in values
                select item.Key + "=" + WebUtility.UrlEncode(item.Value);
            return string.Join("&", valueStrings);
        }

        /// <summary>
        /// Prepare query string from paramaters.
        /// </summary>
        public static string PrepareQueryString(Dictionary<string, object> values)
        {
            // A null value yields key= with nothing after the equals sign; other values go through
            // ToString before encoding.
            if (values == null || values.Count == 0) return string.Empty;
            IEnumerable<string> valueStrings =
                from item in values
                select item.Key + "=" + (item.Value != null ? WebUtility.UrlEncode(item.Value.ToString()) : string.Empty);
            return string.Join("&", valueStrings);
        }
    }
}
