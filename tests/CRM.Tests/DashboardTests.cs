using System.Text.Json.Nodes;
using CRM.Helpers.Models;
using CRM.Services.Api;
using Xunit;

namespace CRM.Tests
{
    /// <summary>The Dashboard of each kind of user: its figures from the server, its banner and its quick actions.</summary>
    [Collection("Phone")]
    public class DashboardTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture fixture;
        public DashboardTests(ServerFixture fixture) { this.fixture = fixture; }

        [Fact]
        public void ARetailersDashboardCountsTodaysOrdersAndShowsTopOrdersAndPrescriptions()
        {
            var line = new OrderItem { UniqueId = Guid.NewGuid(), SupplierId = "medsupply", ProductCode = "P002", ProductName = "Amoxa 250mg Cap", Quantity = 3 };
            // The test is synchronous, so the async call runs on the pool and is waited for.
            Task.Run(() => OrderApi.UpdateOrder("citypharmacy", "citypharmacy", "ret@123", "Retailer", new List<OrderItem> { line })).GetAwaiter().GetResult();
            var screen = Session.SignIn(fixture, "Retailer", "citypharmacy", "ret@123").Screen().ToString();
            // The order just placed is untaken, so it is counted as pending.
            Assert.Contains("label: Today Orders: 1\nlabel: Taken: 0\nlabel: Pending: 1", screen);
            // The chart's eight days end today with the order just placed; the day before has SO1003.
            Assert.Contains($"label: 1\nlabel: {DateTime.Today.AddDays(-1):dd}\nlabel: 1\nlabel: {DateTime.Today:dd}\nlabel: Top Orders {DateTime.Today.AddDays(-7):dd}-{DateTime.Today:dd MMM}", screen);
            Assert.Contains("1. Med Supply Distributors |", screen);
            Assert.Contains("RX-3001 | " + DateTime.Today.ToString("dd-MM-yy") + " | Priya Sharma", screen);
        }

        [Fact]
        public void ASalesmanGetsTheDeliveriesTileAndNoFigures()
        {
            var phone = Session.SignIn(fixture, "Salesman", "ravi", "sales@123", "medsupply");
            var screen = phone.Screen().ToString();
            // A salesman has neither the Payment tile nor the Top Orders chart.
            Assert.DoesNotContain("button: Payment", screen);
            Assert.DoesNotContain("Top Orders", screen);
            phone.Do("tap Deliveries");
            Assert.IsType<CRM.Pages.DeliveriesOutboundResource>(phone.Screen().Page);
        }

        [Fact]
        public void TheQuickActionsOpenTheirScreensAndReachSupport()
        {
            var phone = Session.SignIn(fixture, "Retailer", "citypharmacy", "ret@123");
            foreach (var (tile, page) in new[] { ("Orders", typeof(CRM.Pages.Orders)), ("Invoices", typeof(CRM.Pages.Invoices)), ("Payment", typeof(CRM.Pages.Payments)), ("Fresh Order", typeof(CRM.Pages.FreshOrder)) })
            {
                phone.Do("tap " + tile);
                // The opened page is looked for anywhere on the page stack, not only on top.
                Assert.Contains(phone.Screen().Pages, p => p.GetType() == page);
                phone.Do("back");
            }
            Assert.Contains("== Select Distributor ==", phone.Do("tap Catalog"));
            // Two backs return to the Dashboard before Email Support.
            Do(phone, "back", "back", "tap Email Support");
            // Outside records what the app sends to other apps; the mail goes out as a SEND
            // intent.
            Assert.Contains(StandIn.Phone.Outside, o => o.Contains("android.intent.action.SEND") && o.Contains("SUBJECT=Support Request"));
            phone.Do("tap Call Support");
            // Call Support asks through an action sheet: the support numbers, then Cancel last.
            Assert.Equal(new[] { "5550100000", "5550100001", "Cancel" }, phone.Screen().Prompts.Last().Buttons);
        }

        static void Do(Launcher.Phone phone, params string[] commands) { foreach (var command in commands) phone.Do(command); }

        [Fact]
        public void FreshOrderIsLockedBelowTheServersMinimumVersion()
        {
            // The store is shared by every test of this class, so MinVersion is put back in
            // finally.
            var app = (JsonObject)fixture.Server.Store.Root["AppVersion"];
            var was = app["MinVersion"].GetValue<string>();
            app["MinVersion"] = "9.0";
            try
            {
                var phone = Session.SignIn(fixture, "Retailer", "citypharmacy", "ret@123");
                phone.Do("tap Fresh Order");
                var asked = phone.Screen().Prompts.Last();
                Assert.Equal(("Locked", "You need to Update this App to Proceed for Ordering!"), (asked.Title, asked.Message));
                // Ordering stays locked: the app remains on the Dashboard.
                Assert.Equal("Dashboard", phone.Screen().Title);
            }
            finally { app["MinVersion"] = was; }
        }

        [Fact]
        public void TheBannerFollowsTheNetwork()
        {
            var phone = Session.SignIn(fixture, "Distributor", "medsupply", "dist@123");
            try
            {
                // The banner is read when the Dashboard opens again, so each state is followed by
                // a reopening.
                StandIn.Phone.Online = false;
                phone.Do("menu");
                Assert.Contains("label: Internet connectivity lost!", phone.Do("tap Dashboard"));
                StandIn.Phone.Online = true;
                phone.Do("menu");
                Assert.Contains("label: Connected...", phone.Do("tap Dashboard"));
            }
            finally { StandIn.Phone.Online = true; }
        }
    }
}
