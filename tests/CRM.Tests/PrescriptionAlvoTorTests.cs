using StandIn.Server;
using Xunit;

namespace CRM.Tests
{
    /// <summary>A Retailer's prescription orders, and AlvoTor's drug guide with its new-product report.</summary>
    [Collection("Phone")]
    public class PrescriptionAlvoTorTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture fixture;
        public PrescriptionAlvoTorTests(ServerFixture fixture) { this.fixture = fixture; }

        /// <summary>
        /// Each test signs in as the citypharmacy Retailer on a new phone and opens one menu entry
        /// from the dashboard.
        /// </summary>
        Launcher.Phone Open(string menu)
        {
            var phone = Session.SignIn(fixture, "Retailer", "citypharmacy", "ret@123");
            phone.Do("menu");
            phone.Do("tap " + menu);
            return phone;
        }

        [Fact]
        public void APrescriptionOpensSeenWithItsItemsAndImagesAndTheChosenStatusReachesTheServer()
        {
            var phone = Open("Prescriptions");
            // The order record is taken from the server's store before the row is opened, and the
            // asserts after opening it expect this same record to show the app's updates.
            var order = fixture.Server.Store.All("RxOrders").Single(o => o.S("OrderNumber") == "RX-3001");
            // The first row is read before it is opened, so it still shows Un-read.
            var first = Deliveries.Rows(phone.Screen().ToString())[0];
            Assert.Contains("RX-3001", first);
            Assert.Contains("Un-read", first);
            var preview = phone.Do("row 1");
            Assert.Contains("picker: Order Placed", preview);
            Assert.Contains("label: Feverin 500mg Tab, 10x10", preview);
            Assert.Contains("label: Coughex Syrup 100ml, 1x100ml", preview);
            Assert.Contains("label: 135.00", preview);
            Assert.Contains("/images/rx-3001-1.png", preview);
            Assert.True(order.B("IsSeen"));
            Assert.Equal("Order Placed", order.S("Status"));

            // There is no save button here: each status picked must reach the server at once, so
            // it is checked right after the pick.
            Assert.Contains("picker: Packed", phone.Do("pick picker Packed"));
            Assert.Equal("Packed", order.S("Status"));
            phone.Do("pick picker Approved");
            Assert.Equal("Approved", order.S("Status"));
        }

        [Fact]
        public void AlvoTorFindsProductsCompaniesAndGenericsWithTheirStockistsAndDialsOne()
        {
            var phone = Open("AlvoTor");
            phone.Do("type \"Search Product\" Feverin");
            // Opening a found product lists its stockists, and SIMILAR lists products after the
            // bar with the same generic name.
            Assert.Contains("Med Supply Distributors", phone.Do("row 1"));
            Assert.Contains("Pyrex 650, 15 Tab | Paracetamol", phone.Do("tap SIMILAR"));
            phone.Do("tap STOCKISTS");
            phone.Do("tap dial.png");
            // The number answered at the dial prompt leaves the phone as a tel: intent, which
            // shows in Outside.
            phone.Do("answer 9822000001");
            Assert.Contains(StandIn.Phone.Outside, line => line.Contains("tel:9822000001"));
            phone.Do("tap PRODUCTS");
            phone.Do("type \"Search Product\" Pyrex");
            Assert.Contains("Pharma Link Agencies", phone.Do("row 1"));
            Assert.Contains("Feverin 500, 10 Tab | Paracetamol", phone.Do("tap SIMILAR"));

            phone.Do("tap Company");
            phone.Do("type \"Search Company\" Orion");
            var stockists = phone.Do("row 1");
            Assert.Contains("Med Supply Distributors", stockists);
            Assert.Contains("Pharma Link Agencies", stockists);
            Assert.Contains("Allerfree 10", phone.Do("tap PRODUCTS"));

            phone.Do("tap Generic");
            phone.Do("type \"Search Generic\" Amox");
            var products = Deliveries.Rows(phone.Do("row 1"));
            // The one Amox generic found opens to exactly two products, in this order.
            Assert.Equal(2, products.Length);
            Assert.Contains("Amoxa 250mg Capsule", products[0]);
            Assert.Contains("Moxicap 500mg Capsule", products[1]);
        }

        [Fact]
        public void ReportingANewProductNeedsItsNamePackAndCompany()
        {
            var phone = Open("AlvoTor");
            phone.Do("tap \"REPORT NEW PRODUCT\"");
            var refused = phone.Do("tap \"REPORT NOW\"");
            Assert.Contains("Product Name is required", refused);
            Assert.Contains("Company Name is required", refused);
            phone.Do("answer OK");
            phone.Do("type \"New Product Name\" Dolo 650");
            phone.Do("type \"Product's Packing\" 15 Tab");
            phone.Do("type \"Company of the Product\" Micro Labs");
            phone.Do("type \"MRP, if known\" 30.5");
            Assert.Contains("Thank you for Your Valuable Contribution!", phone.Do("tap \"REPORT NOW\""));
            Assert.Contains("== Product ==", phone.Do("answer Ok"));
            var report = Assert.Single(fixture.Server.Store.All("ReportedProducts"));
            // The MRP is kept as a number, and ReportedBy is the signed-in username.
            Assert.Equal(("Dolo 650", "15 Tab", "Micro Labs", 30.5, "citypharmacy"),
                (report.S("ProductName"), report.S("ProductPack"), report.S("CompanyName"), report.N("MRP"), report.S("ReportedBy")));
        }
    }
}
