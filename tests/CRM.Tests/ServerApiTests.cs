using System.Text;
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Services.Api;
using Newtonsoft.Json;
using Xunit;

namespace CRM.Tests
{
    /// <summary>The back-end stand-in, started in-process and named by the app's CRM_SERVER setting, for one test class.</summary>
    public sealed class ServerFixture : IAsyncLifetime
    {
        StandIn.Server.BackEnd server;
        public StandIn.Server.BackEnd Server => server;

        public async Task InitializeAsync()
        {
            server = await StandIn.Server.BackEnd.StartAsync("http://127.0.0.1:0");
            Environment.SetEnvironmentVariable("CRM_SERVER", server.Url + "/");
        }

        public async Task DisposeAsync()
        {
            Environment.SetEnvironmentVariable("CRM_SERVER", null);
            await server.DisposeAsync();
        }
    }

    /// <summary>The app's own Api classes against the back-end: login, paging, order upload and the payment configuration.</summary>
    [Collection("Phone")]
    public class ServerApiTests : IClassFixture<ServerFixture>
    {
        const string Retailer = "citypharmacy", Password = "ret@123", Supplier = "medsupply";

        [Fact]
        public async Task LoginTakesTheRightPasswordAndKindAndRefusesTheOthers()
        {
            var user = await UserApi.Login(Retailer, Retailer, Password, "Retailer");
            Assert.Equal(Retailer, user.Workspace);
            var refused = await Assert.ThrowsAsync<Exception>(() => UserApi.Login(Retailer, Retailer, "wrong", "Retailer"));
            Assert.Contains("Invalid Workspace, Username or Password", refused.Message);
            await Assert.ThrowsAsync<Exception>(() => UserApi.Login(Retailer, Retailer, Password, "Distributor"));
        }

        [Fact]
        public async Task PagesFollowOnUntilAShortPage()
        {
            var all = await ProductApi.Products(Retailer, Retailer, Password, Supplier, Limit: 1000);
            var first = await ProductApi.Products(Retailer, Retailer, Password, Supplier, Start: 0, Limit: 5);
            var second = await ProductApi.Products(Retailer, Retailer, Password, Supplier, Start: 5, Limit: 5);
            Assert.Equal(5, first.Count);
            Assert.InRange(second.Count, 1, 4);
            Assert.Equal(all.Select(p => p.ProductCode), first.Concat(second).Select(p => p.ProductCode));
        }

        [Fact]
        public async Task AnUploadedOrderComesBackWithItsNumberOnceAndShowsInOrders()
        {
            var line = new OrderItem { UniqueId = Guid.NewGuid(), SupplierId = Supplier, ProductCode = "P001", ProductName = "Feverin 500mg Tab", Quantity = 5 };
            var sent = Assert.Single(await OrderApi.UpdateOrder(Retailer, Retailer, Password, "Retailer", new List<OrderItem> { line }));
            Assert.Equal(line.UniqueId, sent.UniqueId);
            Assert.False(string.IsNullOrEmpty(sent.OrderNumber));
            // The sync sends an order again until it is marked synced: the same line keeps its number.
            Assert.Equal(sent.OrderNumber, (await OrderApi.UpdateOrder(Retailer, Retailer, Password, "Retailer", new List<OrderItem> { line }))[0].OrderNumber);
            Assert.Single(await OrderApi.Orders(Retailer, Retailer, Password), o => o.OrderNumber == sent.OrderNumber);
        }

        [Fact]
        public async Task ThePaymentConfigurationDecryptsWithTheUsersPasswordHash()
        {
            var model = await PaymentApi.PaymentConfig(Retailer, Retailer, Password, Supplier, "ReceiptSetup", false, 0, 500);
            // As the payment screens decrypt it.
            var hash = Utils.getHashSha256(Password);
            var aes = new Aes(Encoding.UTF8.GetBytes(hash.Substring(hash.Length - 32)), Encoding.UTF8.GetBytes(hash.Substring(hash.Length - 16)));
            var configs = JsonConvert.DeserializeObject<List<PaymentConfig>>(aes.DecryptFromBase64String(model.Data));
            Assert.Contains(configs, c => c.PaymentOption == "PaymentGateway" && c.MERCHANTKEY != null);
            Assert.Contains(configs, c => c.PaymentOption == "NACH");
        }
    }
}
