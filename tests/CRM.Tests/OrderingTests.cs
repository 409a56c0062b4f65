using CRM.Services.Api;
using StandIn.Server;
using Xunit;

namespace CRM.Tests
{
    /// <summary>Ordering as the users do it on the phone: Fresh Order, the preview, Orders, the quick order popup,
    /// Product Availability, Bounced Products, Catalog and Scheme Offers.</summary>
    [Collection("Phone")]
    public class OrderingTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture fixture;
        public OrderingTests(ServerFixture fixture) { this.fixture = fixture; }

        static string Do(Launcher.Phone phone, params string[] commands)
        {
            var screen = "";
            foreach (var command in commands) screen = phone.Do(command);
            return screen;
        }

        static string Asked(Launcher.Phone phone) => phone.Screen().Prompts.Last().Message;

        static List<CRM.Helpers.Models.OrderItem> Lines(string number) =>
            Task.Run(() => OrderApi.OrderItems("citypharmacy", "citypharmacy", "ret@123", "", "", number)).GetAwaiter().GetResult();

        Launcher.Phone Retailer() => Session.SignIn(fixture, "Retailer", "citypharmacy", "ret@123");

        /// <summary>Fresh Order with Med Supply and a line of Feverin (scheme 10+1) of the quantity typed.</summary>
        static string AddFeverin(Launcher.Phone phone, string quantity) =>
            Do(phone, "tap Fresh Order", "row 1", "type product fever", "row productList 1", "type quantity " + quantity, "tap Add");

        [Fact]
        public void ARetailerPlacesAnOrderThatTheServerNumbers()
        {
            var phone = Retailer();
            // 22 under the scheme 10+1: 20 paid and 2 free, 20 x 14.00.
            Assert.Contains("Feverin 500mg Tab, 10x10 | 2 | 14.00 | 280.00", AddFeverin(phone, "22"));
            // The supplier's products and stock were downloaded into its own database.
            using (var db = new SQLite.SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "medsupply.db")))
                Assert.Equal(500, db.Table<CRM.Repositories.Product>().First(p => p.ProductCode == "P001").Closing);
            Do(phone, "tap Preview", "type \"Order Remarks\" call first", "tap PLACE ORDER");
            Assert.StartsWith("Order Placed Successfully:\r\nSO", Asked(phone));
            var line = Assert.Single(Lines(Asked(phone).Split('\n').Last()));
            Assert.Equal((20d, 2d, "call first", "Delivery to Store"), (line.Quantity, line.FreeQuantity, line.Remarks, line.DeliveryOption));
            Assert.Contains("== Dashboard ==", phone.Do("answer Ok"));
        }

        [Fact]
        public void ChangeMovesTheWholeOrderToTheCustomerChosen()
        {
            var phone = Session.SignIn(fixture, "Distributor", "medsupply", "dist@123");
            Do(phone, "tap Fresh Order", "type \"Search Companion\" Care", "row 1", "type product fever", "row productList 1", "type quantity 5", "tap Add",
                "type product cough", "row productList 1", "type quantity 3", "tap Add", "tap Change", "type searchCompanion Sunrise", "row 1", "tap Preview", "tap PLACE ORDER");
            var order = fixture.Server.Store.All("Orders").Single(o => o.S("OrderNumber") == Asked(phone).Split('\n').Last());
            Assert.Equal(("C003", 2), (order.S("Code"), order.Items("Items").Count()));
        }

        [Fact]
        public void AddChecksTheLineAndAsksBeforeReplacingOrDeleting()
        {
            var phone = Retailer();
            Do(phone, "tap Fresh Order", "row 1", "tap Add");
            Assert.Equal("Select a Product!\r\nQuantity Required!", Asked(phone));
            Do(phone, "answer Ok", "type product fever", "row productList 1", "type quantity 2.5", "tap Add");
            Assert.Equal("Quantity can't be in decimal!", Asked(phone));
            Do(phone, "answer Ok", "type quantity 10000", "tap Add");
            Assert.Contains("Quantity out of limit!", Asked(phone));
            Do(phone, "answer Ok", "type quantity 5", "tap Add", "type product fever", "row productList 1", "type quantity 7", "tap Add");
            Assert.Contains("Old Quantity: 5\r\n\r\nNew Quantity: 7", Asked(phone));
            Assert.Contains("| 14.00 | 98.00", phone.Do("answer Replace"));
            // The line edited in place takes the scheme again: 33 is 30 paid and 3 free.
            Assert.Contains("| 3 | 14.00 | 420.00", Do(phone, "type entry 33", "tap correct.png"));
            phone.Do("tap delete4.png");
            Assert.Equal("Would you like to delete: Feverin 500mg Tab", Asked(phone));
            Assert.Contains("list orderItemList: (empty)", phone.Do("answer Yes"));
            // With scheme editing on, a free figure typed where the scheme gives none stays.
            Assert.Contains("Feverin 500mg Tab, 10x10 | 1 | 14.00 | 70.00", Do(phone, "type product fever", "row productList 1", "type Free 1", "type quantity 5", "tap Add"));
        }

        [Fact]
        public void ALeadingStarSearchesProductsThatContainTheText()
        {
            var phone = Retailer();
            Assert.DoesNotContain("Feverin", Do(phone, "tap Fresh Order", "row 1", "type product a"));
            Assert.Contains("Amoxa 250mg Cap", phone.Screen().ToString());
            Assert.Contains("Feverin 500mg Tab", phone.Do("type product *a"));
        }

        [Fact]
        public void ACompanionSearchMatchesTheNamesStartAndWithALeadingStarAnyPart()
        {
            var phone = Session.SignIn(fixture, "Distributor", "medsupply", "dist@123");
            Assert.DoesNotContain("City Pharmacy", Do(phone, "tap Fresh Order", "wait 2", "type \"Search Companion\" harm"));
            Assert.Contains("City Pharmacy", phone.Do("type \"Search Companion\" *harm"));
        }

        [Fact]
        public void ADraftIsKeptUnsentAndResumedFromTheDraftTab()
        {
            var phone = Retailer();
            AddFeverin(phone, "4");
            Assert.Contains("== Dashboard ==", Do(phone, "tap Preview", "tap SAVE AS DRAFT"));
            Do(phone, "tap Orders", "tap DRAFT");
            Assert.Contains("Med Supply Distributors (medsupply) | 56.00", phone.Screen().ToString());
            Assert.Contains("Feverin 500mg Tab, 10x10 | 0 | 14.00 | 56.00", phone.Do("row 1"));
        }

        [Fact]
        public void OrdersShowTheirLinesAndRepeatOrderCopiesThemForTheSupplier()
        {
            var phone = Retailer();
            Do(phone, "tap Orders", "tap SO1003");
            // Each order shows its own delivery option, not the one opened before.
            Assert.Contains("label: Delivery to Store", Do(phone, "back", "tap SO1001"));
            Assert.Contains("Allerfree 10mg Tab, 10x10", phone.Screen().ToString());
            var fresh = phone.Do("tap REPEAT ORDER");
            Assert.Contains("label: Med Supply Distributors (medsupply)", fresh);
            Assert.Contains("Azitrex 500mg Tab, 1x3", fresh);
            Assert.Contains("== Fresh Order ==", Do(phone, "back", "answer Yes", "tap Orders", "tap add.png"));
        }

        [Fact]
        public void ByProductDraftsFromThePopupAndPlacesThemAll()
        {
            var phone = Retailer();
            Do(phone, "tap Fresh Order", "tap By Product", "type availabilitySearch fever", "row 1", "tap Draft Order");
            Assert.Equal("Quantity Required!", Asked(phone));
            // 11 under the scheme 10+1: 10 paid at 14.00.
            Assert.Contains("label: 140.00", Do(phone, "answer Ok", "type quantity 11"));
            Assert.Contains("Med Supply Distributors (medsupply) | #1 | 70.00", Do(phone, "type quantity 5", "tap Draft Order"));
            phone.Do("tap Place All Orders");
            Assert.Equal(5d, Assert.Single(Lines(Asked(phone).Split('\n').Last())).Quantity);
        }

        [Fact]
        public void ProductAvailabilityAsksAnInactiveOrdererToOrderFirst()
        {
            var phone = Retailer();
            Assert.Contains("Feverin 500mg Tab, 10x10 | Acme Pharma | Med Supply Distributors", Do(phone, "menu", "tap Product Availability", "type \"Search Product\" fever"));
            Assert.Contains("[OrderProduct]", phone.Do("row 1"));
            phone = Session.SignIn(fixture, "Retailer", "carechemist", "ret@456");
            Assert.Contains("1. You need to Order!", Do(phone, "menu", "tap Product Availability", "type \"Search Product\" fever"));
        }

        [Fact]
        public void BouncedProductsListTheLinesNotSupplied()
        {
            var phone = Retailer();
            var list = Do(phone, "menu", "tap Bounced Products");
            Assert.Contains("SO1001 | " + DateTime.Today.AddDays(-4).ToString("dd-MM-yy") + " | Allerfree 10mg Tab, 10x10 | Med Supply Distributors | 40", list);
            Assert.Contains("Multivita Syrup 200ml", list);
            Assert.DoesNotContain("Allerfree", Do(phone, "type \"Search Product\" multi", "wait 1.5"));
        }

        [Fact]
        public void TheCatalogPutsAProductOfACompanyInTheCart()
        {
            var phone = Retailer();
            Assert.Contains("== Select Distributor ==", phone.Do("tap Catalog"));
            // Picking the distributor loads its companies.
            Assert.Contains("Zenith Labs", phone.Do("row 1"));
            Do(phone, "type Company acme", "wait 1");
            var products = Do(phone, "row companies 1");
            Assert.Contains("Rehydra ORS 21g", products);
            Assert.DoesNotContain("Amoxa", products);
            Do(phone, "row products 2", "type quantity 12", "tap Add", "tap Categories", "type Category syr", "wait 1");
            Assert.Contains("Coughex Syrup 100ml", Do(phone, "row categories 1"));
            var preview = Do(phone, "row products 1", "type quantity 3", "tap Add", "tap Preview");
            Assert.Contains("Feverin 500mg Tab, 10x10 | 11 | 1", preview);
            Assert.Contains("Coughex Syrup 100ml, 1x100ml | 3 | 0", preview);
            Assert.Contains("label: 340.00", preview);
        }

        [Fact]
        public void CompanyAndCategorySearchesTypedTogetherBothRun()
        {
            var phone = Retailer();
            Do(phone, "tap Catalog", "row 1");
            // Both searches are typed within one 750 ms pause: each list's timer runs its own search.
            phone.Settle = TimeSpan.FromMilliseconds(100);
            Do(phone, "type Company acme", "tap Categories", "type Category syr");
            phone.Settle = TimeSpan.FromSeconds(1);
            Assert.Contains("Coughex Syrup 100ml", Do(phone, "wait 2", "row categories 1"));
            var companies = Do(phone, "tap Companies");
            Assert.Contains("Acme Pharma", companies);
            Assert.DoesNotContain("Zenith Labs", companies);
        }

        [Fact]
        public void SchemeOffersAreInTheMenu()
        {
            var phone = Retailer();
            var offers = Do(phone, "menu", "tap Scheme Offers");
            Assert.Contains("Feverin 500mg Tab, 10x10 | Acme Pharma | 10 | + | 1", offers);
            Assert.DoesNotContain("Azitrex", offers);
            Assert.Contains("Gastrosafe 40mg Tab", phone.Do("tap SCHEME OFFERS"));
        }
    }

    /// <summary>A list longer than one page, on its own server: the orders added here must not reach the tests above.</summary>
    [Collection("Phone")]
    public class OrdersPagingTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture fixture;
        public OrdersPagingTests(ServerFixture fixture) { this.fixture = fixture; }

        [Fact]
        public void ScrollingToTheLastOrderLoadsTheNextPage()
        {
            var store = fixture.Server.Store;
            var order = store.All("Orders").First(o => o.Is("OrderNumber", "SO1001"));
            for (var i = 0; i < 60; i++) store.Add("Orders", order.Copy().Set("OrderNumber", $"SO{2000 + i}").Set("OrderDate", DateTime.Today.AddDays(-30 - i)));
            var phone = Session.SignIn(fixture, "Retailer", "citypharmacy", "ret@123");
            Assert.DoesNotContain("SO2059", phone.Do("tap Orders"));
            Assert.Contains("SO2059", phone.Do("scroll"));
        }
    }
}
