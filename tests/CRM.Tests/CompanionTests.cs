using StandIn.Server;
using Xunit;

namespace CRM.Tests
{
    /// <summary>The menu's Companions page (find, requests, customers, a companion's location) and the companion picker.</summary>
    [Collection("Phone")]
    public class CompanionTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture fixture;
        public CompanionTests(ServerFixture fixture) { this.fixture = fixture; }

        Launcher.Phone Companions(string kind, string user, string password)
        {
            var phone = Session.SignIn(fixture, kind, user, password);
            phone.Do("menu");
            phone.Do("tap Companions");
            return phone;
        }

        [Fact]
        public void ARetailerWithoutCompanionsFindsADistributorAndSendsARequest()
        {
            var phone = Companions("Retailer", "newlife", "ret@789");
            Assert.Contains("list #1: (empty)", phone.Do("tap \"MY COMPANIONS\""));
            phone.Do("tap FIND");
            phone.Do("type findCompanion pharma");
            Assert.Contains("Request sent Successful!", phone.Do("tap addfriend.png"));
            Assert.Contains(fixture.Server.Store.All("Requests"), r => r.S("From") == "newlife" && r.S("To") == "pharmalink");
        }

        [Fact]
        public void ARetailerSeesItsPendingRequestAndNoRequestIconForItsOwnDistributor()
        {
            var phone = Companions("Retailer", "carechemist", "ret@456");
            Assert.Contains("Pharma Link Agencies", phone.Do("tap \"PENDING REQUEST\""));
            phone.Do("tap FIND");
            var found = phone.Do("type findCompanion med");
            Assert.Contains("Med Supply Distributors", found);
            Assert.DoesNotContain("addfriend.png", found);
        }

        [Fact]
        public void ADistributorAddsACustomerWhomThePickerThenOffers()
        {
            var phone = Companions("Distributor", "pharmalink", "dist@456");
            phone.Do("type findCompanion care");
            Assert.Contains("Customer added to My Customers!", phone.Do("tap add.png"));
            Assert.Contains(fixture.Server.Store.All("Mappings"), m => m.S("SupplierId") == "pharmalink" && m.S("BuyerId") == "carechemist");
            Assert.DoesNotContain(fixture.Server.Store.All("Requests"), r => r.S("From") == "carechemist" && r.S("To") == "pharmalink");

            // The picker of a new receipt: back chooses no one; a found customer is taken with its bills.
            phone.Do("answer Ok");
            phone.Do("menu");
            phone.Do("tap Receipts");
            phone.Do("tap add.png");
            Assert.Contains("== Select Companion ==", phone.Do("tap \"Select Customer\""));
            Assert.Contains("label: Select Customer", phone.Do("back"));
            phone.Do("tap \"Select Customer\"");
            phone.Do("type searchCompanion care");
            var receipt = phone.Do("row 1");
            Assert.Contains("== Receipt ==", receipt);
            Assert.DoesNotContain("Select Customer", receipt);
        }

        [Fact]
        public void ACustomerLocationIsMarkedWhereThePhoneStandsAndNotWithoutGps()
        {
            var phone = Companions("Distributor", "medsupply", "dist@123");
            phone.Do("gps off");
            phone.Do("tap CUSTOMERS");
            // Care Chemist's stored point is not taken for the customer opened next.
            phone.Do("row 1");
            phone.Do("back");
            // Leaving the customer lets go of the GPS updates that opening it started.
            Assert.False(CRM.CrossDevice.CrossGeolocator.Current.IsListening);
            Assert.Contains("Fresh Start Pharmacy", phone.Do("row 3"));
            phone.Do("tap LOCATION");
            Assert.Contains("Nothing to update!", phone.Do("tap \"MARK LOCATION\""));
            phone.Do("answer Ok");
            phone.Do("back");

            phone.Do("gps 18.5167 73.8790");
            phone.Do("row 3");
            phone.Do("tap LOCATION");
            phone.Do("wait 1");
            Assert.Contains("Location updated successful!", phone.Do("tap \"MARK LOCATION\""));
            var mapping = fixture.Server.Store.All("Mappings").Single(m => m.S("SupplierId") == "medsupply" && m.S("Code") == "C005");
            Assert.Equal((18.5167, 73.8790), (mapping.N("Latitude"), mapping.N("Longitude")));
        }
    }
}
