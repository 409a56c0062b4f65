using StandIn.Server;
using Xunit;

namespace CRM.Tests
{
    /// <summary>The distributor's jobs: receipts and collection links, manual receipts, outstanding and the ledger.</summary>
    [Collection("Phone")]
    public class ReceiptTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture fixture;
        public ReceiptTests(ServerFixture fixture) { this.fixture = fixture; }

        Launcher.Phone Distributor(string dataDir = null) => Session.SignIn(fixture, "Distributor", "medsupply", "dist@123", dataDir: dataDir);

        [Fact]
        public void ALinkIsSentForTheTickedBillsAndSharedByEmail()
        {
            var phone = Distributor();
            phone.Do("menu");
            phone.Do("tap Payments");
            Assert.Contains("City Pharmacy | 4000.00 | NACH | Received | TxnId: | TXN1002", phone.Do("tap Receipts"));
            phone.Do("tap add.png");
            phone.Do("row 1");
            phone.Do("back");
            phone.Do("row 2");
            Assert.Contains("? Information: You need to select some bills for Link!", phone.Do("tap SEND LINK"));
            phone.Do("answer Got it!");
            Assert.Contains("₹ 12500.00", phone.Do("tap [ ]"));
            phone.Do("tap SEND LINK");
            var link = fixture.Server.Store.All("PaymentLinks").Last();
            Assert.Equal("INV-101", link.S("BillNumber"));
            Assert.Contains("SUBJECT=Payment Link By: Med Supply Distributors", StandIn.Phone.Outside.Last());
            Assert.Contains(link.S("Url") + "\n\nfor INR 12500.00", StandIn.Phone.Outside.Last());
            // The sent link is listed first among the collection links, and shared again from there.
            Assert.Contains("1. " + DateTime.Today.ToString("dd-MM-yy") + " | City Pharmacy | 12500.00", phone.Do("tap COLLECTION LINKS"));
            phone.Do("tap share.png");
            Assert.Contains(link.S("Url"), StandIn.Phone.Outside.Last());
        }

        [Fact]
        public void AManualReceiptPaysTheTickedBillsAfterItsChecks()
        {
            var phone = Distributor();
            phone.Do("menu");
            phone.Do("tap Receipts");
            phone.Do("tap add.png");
            // The placeholder "Select Customer" is no customer.
            Assert.Contains("Error Updating Receipt. Exception: Select Customer!", phone.Do("tap UPDATE RECEIPT"));
            phone.Do("answer Ok");
            // A customer chosen again, after another, shows its own bills.
            phone.Do("tap Select Customer");
            phone.Do("row 2");
            phone.Do("tap CONTINUE RECEIPT");
            Assert.Contains("Error Updating Receipt. Exception: Amount is Required!", phone.Do("tap UPDATE RECEIPT"));
            phone.Do("answer Ok");
            phone.Do("tap \"City Pharmacy\"");
            Assert.Contains("1. INV-104 |", phone.Do("row 1"));
            phone.Do("tap [ ]");
            Assert.Contains("entry Amount Received: 3200", phone.Do("tap CONTINUE RECEIPT"));
            // Another customer, chosen and left without bills, takes neither those bills nor their amount.
            phone.Do("tap \"Care Chemist\"");
            phone.Do("row 3");
            var other = phone.Do("back");
            Assert.Contains("label: Select Bills", other);
            Assert.Contains("entry Amount Received: 0", other);
            phone.Do("tap \"Fresh Start Pharmacy\"");
            phone.Do("row 1");
            phone.Do("tap [ ]");
            phone.Do("tap CONTINUE RECEIPT");
            phone.Do("pick picker Cheque");
            phone.Do("type \"Cheque Number\" 445566");
            Assert.Contains("? Information: Receipt updated successful!", phone.Do("tap UPDATE RECEIPT"));
            Assert.Contains("1. " + DateTime.Today.ToString("dd-MM-yy") + " | Care Chemist | 3200.00 | INV-104", phone.Do("answer Ok"));
            var receipt = fixture.Server.Store.All("ManualReceipts").Last();
            Assert.Equal(("445566", 2d), (receipt.S("ChequeNumber"), receipt.N("ModeOfPayment")));
            Assert.Equal(0, fixture.Server.Store.All("Outstanding").Single(b => b.Is("DocumentNumber", "INV-104")).N("PendingAmount"));
        }

        [Fact]
        public void OutstandingAndLedgerShowACompanionsTotalsAndShareTheServersPdf()
        {
            var dir = Directory.CreateTempSubdirectory("crm-phone").FullName;
            var phone = Distributor(dir);
            var bills = fixture.Server.Store.All("Outstanding").Where(b => b.Is("SupplierId", "medsupply") && b.Is("Code", "C001")).ToList();
            phone.Do("menu");
            phone.Do("tap Outstanding");
            var outstanding = phone.Do("row 2");
            Assert.Contains("label: City Pharmacy", outstanding);
            Assert.Contains($"label: Total:\nlabel: {bills.Sum(b => b.N("PendingAmount")):0.00}", outstanding);
            phone.Do("tap share");
            Assert.Contains("SUBJECT=Outstanding", StandIn.Phone.Outside.Last());
            Assert.StartsWith("%PDF", File.ReadAllText(Directory.GetFiles(dir, "Outstanding.pdf", SearchOption.AllDirectories).Single()));
            phone.Do("menu");
            phone.Do("tap A/c Ledger");
            Assert.Contains("Sale INV-115 |", phone.Do("row 2"));
            phone.Do("tap share");
            Assert.Contains("SUBJECT=Ledger", StandIn.Phone.Outside.Last());
            Assert.Contains("INV-115", File.ReadAllText(Directory.GetFiles(dir, "Ledger.pdf", SearchOption.AllDirectories).Single()));
        }
    }
}
