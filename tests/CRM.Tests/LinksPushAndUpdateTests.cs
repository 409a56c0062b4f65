using System.Text.Json.Nodes;
using CRM.Repositories;
using CRM.Services.Api;
using Plugin.FirebasePushNotification;
using StandIn.Server;
using Xunit;

namespace CRM.Tests
{
    /// <summary>What reaches the app from outside and what it does in the background: deep links, push notifications
    /// and the token refresh, the update check with its minimum version, and the upload of unsent orders.</summary>
    [Collection("Phone")]
    public class LinksPushAndUpdateTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture fixture;
        Store Store => fixture.Server.Store;

        public LinksPushAndUpdateTests(ServerFixture fixture) { this.fixture = fixture; }

        /// <summary>
        /// The work runs on the thread pool and the test blocks until it ends, so its awaits do not
        /// resume on the test's own thread.
        /// </summary>
        static T Off<T>(Func<Task<T>> work) => Task.Run(work).Result;

        [Fact]
        public void ADeepLinkOpensItsPageForTheStoredUserAndOtherwiseTheStart()
        {
            // With no user stored, every link stops at the login.
            Assert.Contains("[LoginPage]", Session.Start(fixture, "applinks://store-links.example/orders").Screen().ToString());

            Session.SignIn(fixture, "Retailer", "citypharmacy", "ret@123");
            // Restarting with the payment link opens that link's payment of 14000.00.
            var link = StartAndAccountTests.Restart(fixture, "applinks://store-links.example/payment/r/6f1c2a9e-3b7d-4c55-9a1e-2d4f8b7c0a11").Screen().ToString();
            Assert.Contains("== Make Payment ==", link);
            Assert.Contains("₹ 14000.00", link);
            // A web address of the portal is routed like an app link.
            Assert.Contains("== Invoices ==", StartAndAccountTests.Restart(fixture, "http://shop.portal-one.example/Invoices").Screen().ToString());
            // An unknown path falls back to the Dashboard.
            Assert.Contains("== Dashboard ==", StartAndAccountTests.Restart(fixture, "applinks://store-links.example/nowhere").Screen().ToString());
        }

        [Fact]
        public void AnOpenedNotificationLeadsToOrdersOrInvoicesAndANewTokenIsRegistered()
        {
            var phone = Session.SignIn(fixture, "Distributor", "medsupply", "dist@123");
            // A message naming an order opens Orders; any other text, even one naming no invoice,
            // opens Invoices.
            Assert.Contains("== Orders ==", phone.Do("notify Order #1042 is placed by City Pharmacy"));
            Assert.Contains("== Invoices ==", phone.Do("notify Invoice #INV-115 is ready"));
            Assert.Contains("== Invoices ==", phone.Do("notify Stock arrived"));

            var old = CrossFirebasePushNotification.Current.Token;
            // Initializing again with a forced refresh hands out a new token; the wait gives the
            // app time to send it.
            FirebasePushNotificationManager.Initialize(Android.App.Application.Context, FirebasePushNotificationManager.Categories.ToArray(), true);
            phone.Do("wait 1");
            Assert.NotEqual(old, CrossFirebasePushNotification.Current.Token);
            // The server keeps the token on the user's record.
            Assert.Equal(CrossFirebasePushNotification.Current.Token, Store.FindUser("medsupply", "medsupply").S("Token"));
        }

        [Fact]
        public void TheUpdateCheckKeepsTheMinimumVersionBelowWhichFreshOrderIsLocked()
        {
            var version = (JsonObject)Store.Root["AppVersion"];
            version.Set("LatestVersion", "1.2").Set("MinVersion", "1.1");
            // The store offers a newer build, so an immediate update is asked for at sign-in.
            StandIn.AppStore.AvailableVersionCode = 7;
            // The versions are shared by every test on this server, so the finally puts them back
            // even if a check fails.
            try
            {
                var phone = Session.SignIn(fixture, "Retailer", "newlife", "ret@789");
                Assert.Contains($"store: update {StandIn.Phone.PackageName} to version 7 (immediate)", StandIn.Phone.Outside);
                Assert.Contains("1.2  [imgClose] [Update] [Remind Later]", phone.Screen().ToString());
                phone.Do("menu");
                Assert.Contains("? Locked: You need to Update this App to Proceed for Ordering!", phone.Do("tap \"Fresh Order\""));
                phone.Do("answer Ok");
                phone.Do("answer Update");
                Assert.Contains($"data=market://details?id={StandIn.Phone.PackageName}", StandIn.Phone.Outside.Last());
                // The deep link to Fresh Order is locked as well, over the Dashboard.
                var link = StartAndAccountTests.Restart(fixture, "applinks://store-links.example/freshorder").Screen().ToString();
                Assert.Contains("== Dashboard ==", link);
                Assert.Contains("? Locked: You need to Update this App to Proceed for Ordering!", link);

                // At the minimum version the order page opens; with no newer version there is no overlay.
                version.Set("LatestVersion", "1.0").Set("MinVersion", "1.0");
                // Null means the store has no newer build.
                StandIn.AppStore.AvailableVersionCode = null;
                phone = Session.SignIn(fixture, "Retailer", "newlife", "ret@789");
                Assert.Empty(phone.Screen().Prompts);
                phone.Do("menu");
                Assert.Contains("== Fresh Order ==", phone.Do("tap \"Fresh Order\""));
            }
            finally
            {
                version.Set("LatestVersion", "1.0").Set("MinVersion", "1.0");
                StandIn.AppStore.AvailableVersionCode = null;
            }
        }

        [Fact]
        public void UnsentOrdersAreUploadedInTheBackgroundAfterAMinute()
        {
            var phone = Session.SignIn(fixture, "Retailer", "carechemist", "ret@456");
            // Sync false marks an order not yet uploaded; the draft is unsent as well but must
            // stay on the phone.
            Order Line(string code, bool draft) => new Order { UniqueId = Guid.NewGuid(), SupplierId = "medsupply", ProductCode = code, Quantity = 3, IsDraft = draft, Sync = false };
            var (unsent, draft) = (Line("P001", false), Line("P002", true));
            Off(() => CRMApp.db.Orders.AddAsync(unsent));
            Off(() => CRMApp.db.Orders.AddAsync(draft));

            // At 30 seconds the upload has not run yet.
            phone.Do("wait 30");
            Assert.False(Off(() => CRMApp.db.Orders.GetAsync(unsent.Id)).Sync);
            // Then up to 12 more waits of 5 seconds, 60 seconds in all, until the order is marked
            // sent.
            for (var i = 0; i < 12 && Off(() => CRMApp.db.Orders.GetAsync(unsent.Id)).Sync != true; i++) phone.Do("wait 5");

            var sent = Off(() => CRMApp.db.Orders.GetAsync(unsent.Id));
            Assert.True(sent.Sync);
            // The server has the order under the number the upload gave it.
            Assert.Contains(Off(() => OrderApi.Orders("carechemist", "carechemist", "ret@456")), o => o.OrderNumber == sent.OrderNumber && o.SupplierId == "medsupply");
            // Drafts are never uploaded.
            Assert.False(Off(() => CRMApp.db.Orders.GetAsync(draft.Id)).Sync);
        }
    }
}
