using System.Net;
using System.Net.Sockets;
using System.Text;
using CRM.Helpers;
using Xunit;

namespace CRM.Tests
{
    /// <summary>ApiClient, which every back-end call goes through: its query string, the URL it sends to and what counts as success.</summary>
    [Collection("Phone")]
    public class ApiClientTests
    {
        /// <summary>Answers one request with the given status and body, and reports what was asked.</summary>
        static async Task<(T Result, HttpListenerRequest Request, string Body)> Serve<T>(int status, string body, Func<string, Task<T>> call)
        {
            // Binding port 0 lets the system choose a free port; the probe releases it at once so
            // HttpListener can take that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The listener answers on another task while the call runs; it serves exactly one
            // request.
            var answer = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                var sent = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                context.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(body);
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
                return (context.Request, sent);
            });
            var result = await call($"http://127.0.0.1:{port}/api/v2/Order");
            // Awaited only after the call has returned, so the response is complete and the
            // request can be reported.
            var (request, sentBody) = await answer;
            return (result, request, sentBody);
        }

        [Fact]
        public async Task QueryValuesAreFormattedEncodedAndReplacedAndThePathJoinsWithOneSlash()
        {
            var client = new ApiClient();
            // Starts from no query values, so the URLs below show only the ones added here.
            client.QueryStringValues.Clear();
            Assert.Equal("http://h/api/Orders", await client.GetUrl("http://h/api", "Orders"));

            client.AddUrlParameter("Term", "a b");
            client.AddUrlParameter("From", new DateTime(2024, 5, 10, 8, 30, 0));
            // Adding Term again replaces its value in place, so Term stays ahead of From.
            client.AddUrlParameter("Term", "x&y");
            client.AddUrlParameter("None", null);
            // A DateTime goes as yyyy-MM-dd HH:mm:ss and null as an empty value; ':' becomes %3A,
            // '&' becomes %26 and a space becomes '+'; the extra slashes on each side collapse to
            // one.
            Assert.Equal("http://h/api/Orders?Term=x%26y&From=2024-05-10+08%3A30%3A00&None=", await client.GetUrl("http://h/api/", "//Orders"));

            var (_, request, _) = await Serve(200, "[]", url => client.GetAsync<List<int>>(url, "/Orders"));
            Assert.Equal("/api/v2/Order/Orders?Term=x%26y&From=2024-05-10+08%3A30%3A00&None=", request.RawUrl);
        }

        [Fact]
        public async Task OnlyStatus200IsSuccessAndOnlyThenIsTheBodyRead()
        {
            var (ok, _, _) = await Serve(200, "[3,4]", url => new ApiClient().GetAsync<List<int>>(url, "Orders"));
            Assert.True(ok.Success);
            Assert.Equal(new[] { 3, 4 }, ok.Data);

            // 201 is a success status, yet only 200 counts as Success, so the body is not read and
            // Data stays null.
            var (created, _, _) = await Serve(201, "[3,4]", url => new ApiClient().GetAsync<List<int>>(url, "Orders"));
            Assert.True(created.IsSuccessStatusCode);
            Assert.False(created.Success);
            Assert.Null(created.Data);

            // A refusal keeps the server's text in Content.
            var (refused, _, _) = await Serve(401, "Invalid password!", url => new ApiClient().GetAsync<List<int>>(url, "Orders"));
            Assert.False(refused.Success);
            Assert.Equal("Invalid password!", refused.Content);
        }

        [Fact]
        public async Task APostSendsItsContentAsJson()
        {
            var (result, request, body) = await Serve(200, "true", url => new ApiClient().PostAsync<bool>(url, "UpdateOrder", new { Quantity = 2, Remarks = "x" }));
            Assert.True(result.Data);
            Assert.Equal("POST", request.HttpMethod);
            Assert.StartsWith("application/json", request.ContentType);
            Assert.Equal("{\"Quantity\":2,\"Remarks\":\"x\"}", body);
        }

        [Fact]
        public async Task AFailedConnectionIsReportedAndOfflineSaysSo()
        {
            // This port was free a moment ago and now nobody listens on it, so the connection is
            // refused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var closed = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();

            var failed = await new ApiClient().GetAsync<List<int>>(closed, "Orders");
            Assert.False(failed.Success);
            Assert.False(string.IsNullOrEmpty(failed.Error));

            // Online is shared phone state; it is restored in finally so later tests in the Phone
            // collection are not left offline.
            StandIn.Phone.Online = false;
            try
            {
                var offline = await new ApiClient().GetAsync<List<int>>(closed, "Orders");
                Assert.Equal("Check your internet connection!", offline.Error);
            }
            finally { StandIn.Phone.Online = true; }
        }
    }
}
