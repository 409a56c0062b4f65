using System.Text.Json.Nodes;
using StandIn.Server;
using Xunit;

namespace CRM.Tests
{
    /// <summary>A delivery row as the back-end holds it, by its bill number.</summary>
    static class Deliveries
    {
        /// <summary>
        /// Single throws if the bill is missing or appears on more than one sheet.
        /// </summary>
        public static JsonObject Row(ServerFixture fixture, string bill) =>
            fixture.Server.Store.All("DeliverySheets").SelectMany(s => s.Items("Rows")).Single(r => r.S("BillNumber") == bill);

        /// <summary>
        /// Item rows are the lines that start with two spaces, a number and a dot.
        /// </summary>
        public static string[] Rows(string screen) =>
            screen.Split('\n').Where(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^  \d+\. ")).ToArray();
    }

    /// <summary>Deliveries for a Distributor: sheets, their pending items and MARK DELIVERED.</summary>
    [Collection("Phone")]
    public class DistributorDeliveryTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture fixture;
        public DistributorDeliveryTests(ServerFixture fixture) { this.fixture = fixture; }

        [Fact]
        public void ADistributorMarksAnItemOfASheetDeliveredAndAnItemWithoutALocationNeedsGps()
        {
            var phone = Session.SignIn(fixture, "Distributor", "medsupply", "dist@123");
            // GPS is off from the start, so any point saved must come from the customer's stored
            // location.
            phone.Do("gps off");
            phone.Do("menu");
            var sheets = phone.Do("tap Deliveries");
            Assert.Contains("DS-201 | ", sheets);
            var items = Deliveries.Rows(phone.Do("row 2"));
            Assert.Equal(2, items.Length);
            Assert.Contains("INV-112", items[0]);
            Assert.Contains("INV-116", items[1]);

            // Care Chemist has a location: no GPS is needed, and the item is delivered there.
            phone.Do("tap preview.png");
            Assert.Contains("Delivery Marked Successful!", phone.Do("tap MARK DELIVERED"));
            var left = Deliveries.Rows(phone.Do("answer Ok"));
            Assert.Contains("INV-116", Assert.Single(left));
            var row = Deliveries.Row(fixture, "INV-112");
            Assert.Equal("Delivered", row.S("Stage"));
            // With GPS off, this latitude can only be Care Chemist's stored one.
            Assert.Equal(18.5074, row.N("Latitude"));

            // Fresh Start has none: with GPS off the detail does not open.
            var screen = phone.Do("tap preview.png");
            Assert.Contains("GPS is not enabled!", screen);
            Assert.Contains("== Ravi Kumar ==", phone.Do("answer Ok"));
            // The detail never opened, so INV-116 is still Shipped.
            Assert.Equal("Shipped", Deliveries.Row(fixture, "INV-116").S("Stage"));
        }
    }

    /// <summary>Deliveries for the delivery man (Salesman ravi, sheets DS-200 and DS-201).</summary>
    [Collection("Phone")]
    public class SalesmanDeliveryTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture fixture;
        public SalesmanDeliveryTests(ServerFixture fixture) { this.fixture = fixture; }

        /// <summary>
        /// Named like the Deliveries class, which is why the tests below qualify that class as
        /// CRM.Tests.Deliveries.
        /// </summary>
        Launcher.Phone Deliveries(double lat, double lon)
        {
            var phone = Session.SignIn(fixture, "Salesman", "ravi", "sales@123", "medsupply");
            // The position is set before Deliveries opens, because the lists are ordered by
            // distance from it.
            phone.Do($"gps {lat} {lon}");
            phone.Do("menu");
            phone.Do("tap Deliveries");
            return phone;
        }

        [Fact]
        public void PickedUpShipmentsJoinThePendingOnesNearestFirstAndARejectedOneLeaves()
        {
            // The phone stands at Care Chemist (INV-112); City Pharmacy (INV-115) is farther.
            var phone = Deliveries(18.5074, 73.8077);
            var pickups = CRM.Tests.Deliveries.Rows(phone.Do("tap PICKUP"));
            Assert.Equal(2, pickups.Length);
            // The nearest pickup comes first.
            Assert.Contains("INV-112", pickups[0]);
            phone.Do("tap ACTION");
            // A received shipment leaves the pickups and becomes pending.
            Assert.Contains("INV-116", Assert.Single(CRM.Tests.Deliveries.Rows(phone.Do("answer \"Shipment Received\""))));
            phone.Do("tap ACTION");
            Assert.Contains("(empty)", phone.Do("answer Reject"));
            Assert.Equal("Rejected", CRM.Tests.Deliveries.Row(fixture, "INV-116").S("Stage"));

            var pending = CRM.Tests.Deliveries.Rows(phone.Do("tap PENDING"));
            Assert.Equal(2, pending.Length);
            Assert.Contains("INV-112", pending[0]);
            // INV-112, received above, now comes first among the pending deliveries because it is
            // nearest.
            Assert.Contains("INV-115", pending[1]);
            // The whole distance-sorted set came in one load: scrolling to its end asks for nothing again.
            Assert.Equal(2, CRM.Tests.Deliveries.Rows(phone.Do("scroll")).Length);
            Assert.Contains("Med Supply Distributors", phone.Do("tap SUMMARY"));
        }

        [Fact]
        public void ADeliveryNeedsASignatureAndSendsItsPngWithTheReceiptAndDocuments()
        {
            // A small file named .png, uploaded as a document; the path sits in its own temporary
            // folder.
            var document = Path.Combine(Directory.CreateTempSubdirectory("crm-doc").FullName, "challan.png");
            File.WriteAllBytes(document, new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });
            // At City Pharmacy: INV-115 is the nearest pending delivery.
            var phone = Deliveries(18.5308, 73.8475);
            phone.Do("tap preview.png");
            phone.Do("tap DETAILS");
            phone.Do("tap DOCUMENTS");
            phone.Do("tap MARK LOCATION");
            // A delivery without a signature is refused, even with its location marked.
            Assert.Contains("Signature Required!", phone.Do("tap MARK DELIVERED"));
            phone.Do("answer Ok");

            phone.Do("tap DOCUMENTS");
            phone.Do("tap DETAILS");
            phone.Do("tap SIGNATURE");
            phone.Do("sign");
            phone.Do("tap DETAILS");
            phone.Do("type \"Who received the Shipment ?\" Mr Shah");
            phone.Do("pick picker Cheque");
            phone.Do("type \"Bank of Cheque\" HDFC");
            // The cheque number stays text, so its leading zeros reach the server.
            phone.Do("type \"Cheque number\" 004512");
            phone.Do("type \"Amount Received\" 5600");
            phone.Do("tap DOCUMENTS");
            phone.Do("tap \"DOCUMENT >>\"");
            phone.Do($"type \"Document path\" {document}");
            Assert.Contains("image " + document, phone.Do("tap UPLOAD"));
            phone.Do("tap MARK LOCATION");
            Assert.Contains("Delivery Marked Successful!", phone.Do("tap MARK DELIVERED"));
            Assert.DoesNotContain("INV-115", phone.Do("answer Ok"));

            var row = CRM.Tests.Deliveries.Row(fixture, "INV-115");
            Assert.Equal("Delivered", row.S("Stage"));
            Assert.Equal("Mr Shah", row.S("RecipientName"));
            Assert.Equal("Cheque", row.S("ReceiptMode"));
            Assert.Equal("004512", row.S("ReceiptChequeNumber"));
            Assert.Equal(5600, row.N("ReceiptAmount"));
            var documents = row.Items("Documents").ToList();
            // The signature comes first, then the uploaded documents in the order they were added.
            Assert.Equal(new[] { "Signature.png", "challan.png" }, documents.Select(d => d.S("DocumentName")));
            // The signature's image travels as base64 text.
            Assert.StartsWith("iVBORw0KGgo", documents[0].S("ImageBinary"));
            Assert.Contains("INV-115", phone.Do("tap DELIVERED"));
        }
    }

    /// <summary>Deliveries for a Retailer (citypharmacy): what is on its way, delivered and completed; MARK AS RECEIVED.</summary>
    [Collection("Phone")]
    public class RetailerDeliveryTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture fixture;
        public RetailerDeliveryTests(ServerFixture fixture) { this.fixture = fixture; }

        [Fact]
        public void ARetailerMarksADeliveryReceivedOnceAndItMovesToCompleted()
        {
            var phone = Session.SignIn(fixture, "Retailer", "citypharmacy", "ret@123");
            phone.Do("menu");
            // Only PLB-509 is on its way to this retailer.
            Assert.Contains("PLB-509", Assert.Single(Deliveries.Rows(phone.Do("tap Deliveries"))));
            Assert.Contains("list completedList: (empty)", phone.Do("tap COMPLETED"));
            Assert.Contains("INV-108", Assert.Single(Deliveries.Rows(phone.Do("tap DELIVERED"))));
            Assert.Contains("Received Marked Successful!", phone.Do("tap \"MARK AS RECEIVED\""));
            Assert.Contains("list deliveredList: (empty)", phone.Do("answer Ok"));
            Assert.Equal("Completed", Deliveries.Row(fixture, "INV-108").S("Stage"));

            // A completed delivery offers no action.
            var completed = phone.Do("tap COMPLETED");
            Assert.Contains("INV-108", Assert.Single(Deliveries.Rows(completed)));
            // The completed delivery shows no MARK AS RECEIVED action.
            Assert.DoesNotContain("MARK AS RECEIVED", completed);
        }
    }
}
