using StandIn.Server;
using Xunit;

namespace CRM.Tests
{
    /// <summary>The retailer's jobs: invoices and paying supplier bills (a link, NACH, the gateway).</summary>
    [Collection("Phone")]
    public class PaymentTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture fixture;
        public PaymentTests(ServerFixture fixture) { this.fixture = fixture; }

        Launcher.Phone Retailer() => Session.SignIn(fixture, "Retailer", "citypharmacy", "ret@123");

        [Fact]
        public void AnInvoiceShowsItsItemsAndItsPictures()
        {
            var phone = Retailer();
            phone.Do("menu");
            // The invoice dates show the day first, then '-'.
            Assert.Contains($"1. INV-115 | {DateTime.Today.AddDays(-3):dd}-", phone.Do("tap Invoices"));
            var detail = phone.Do("row 1");
            Assert.Contains("Feverin 500mg Tab, 10x10 | 100 | 0", detail);
            Assert.Contains("Amoxa 250mg Cap, 10x10 | 10 | 0", detail);
            // Tapping a picture opens it in the viewer, one of one.
            Assert.Contains("images/P001.png (1/1)", phone.Do("tap \"http://images.example/images/P001.png?w=60&h=60\""));
            // Another invoice opened afterwards shows its own lines.
            phone.Do("back");
            // Back twice returns to the invoice list.
            phone.Do("back");
            Assert.Contains("Glarzen 100IU Inj, 1x3ml | 10 | 0", phone.Do("row 3"));
        }

        [Fact]
        public void AnOpenLinkIsPaidByNachWithTheBankPassword()
        {
            var phone = Retailer();
            phone.Do("menu");
            phone.Do("tap Payments");
            Assert.Contains("Med Supply Distributors | 13888.00", phone.Do("tap PAYMENT LINKS"));
            // The link's bills come ticked, each less its early-payment tier: 8400 at 1% and 5600 at 2%.
            var bills = phone.Do("row 1");
            Assert.Contains($"INV-108 | (1%) | {DateTime.Today.AddDays(-12):dd}-", bills);
            Assert.Contains("₹ 14000.00", bills);
            // 84.00 off the 8400 and 112.00 off the 5600.
            Assert.Contains("-196.00", bills);
            phone.Do("tap PAY WITH ....");
            phone.Do("tap \"Bank Account: 50100012345678 of HDFC Bank\"");
            phone.Do("type Password bank@999");
            // The bank password is checked before any payment is made.
            Assert.Contains("? ECS Payment: Password Mismatch!", phone.Do("tap PAY NOW"));
            phone.Do("answer Ok");
            phone.Do("type Password bank@123");
            var paid = phone.Do("tap PAY NOW");
            var payment = fixture.Server.Store.All("Payments").Last();
            // 14000 less the 196 off is 13804.
            Assert.Equal(13804, payment.N("Amount"));
            Assert.Contains($"Transaction Id is: {payment.S("TransactionId")} and will debit from you bank on: {payment.D("PaymentDate"):dd-MMM-yyyy}", paid);
            // A paid link is closed on the server.
            Assert.Equal("Paid", fixture.Server.Store.All("PaymentLinks").First(l => l.Is("UniqueId", "6f1c2a9e-3b7d-4c55-9a1e-2d4f8b7c0a11")).S("Status"));
            Assert.Contains($"Med Supply Distributors | 13804.00 | NACH | Scheduled | TxnId: | {payment.S("TransactionId")}", phone.Do("answer Ok"));
        }

        [Fact]
        public void TheGatewayFailsUnlessItIsToldToSucceed()
        {
            var phone = Retailer();
            phone.Do("menu");
            phone.Do("tap Payments");
            phone.Do("tap add.png");
            // The bills of the supplier chosen after another one are listed.
            phone.Do("row 2");
            phone.Do("back");
            phone.Do("row 1");
            // Nothing is ticked yet, so paying is refused.
            Assert.Contains("? Information: You need to select some bills to pay!", phone.Do("tap PAY WITH ...."));
            phone.Do("answer Got it!");
            Assert.Contains("₹ 12500.00", phone.Do("tap [ ]"));
            phone.Do("tap PAY WITH ....");
            // A credit card adds 2%.
            Assert.Contains("₹ 12750.00", phone.Do("tap \"Credit Card\""));
            Assert.Contains("? Failed: Your payment failed", phone.Do("tap PAY NOW"));
            phone.Do("answer OK");
            phone.Do("back");
            try
            {
                // The gateway setting is static, so the finally puts it back to failing for the
                // other tests.
                StandIn.PaymentGateway.Succeed = true;
                Assert.Contains("? Success: You payment succeed, Thank you", phone.Do("tap PAY NOW"));
            }
            finally { StandIn.PaymentGateway.Succeed = false; }
            // A payment that succeeds returns to the list.
            Assert.Contains("== Payments ==", phone.Do("answer OK"));
        }
    }

    /// <summary>The retailer's bank accounts (their own server: a reset password must not reach the payments above).</summary>
    [Collection("Phone")]
    public class BankAccountTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture fixture;
        public BankAccountTests(ServerFixture fixture) { this.fixture = fixture; }

        Launcher.Phone Retailer() => Session.SignIn(fixture, "Retailer", "citypharmacy", "ret@123");

        [Fact]
        public void PaymentAndReceiptAccountsAreAddedWithTheirChecks()
        {
            var phone = Retailer();
            phone.Do("menu");
            phone.Do("tap Payments");
            phone.Do("tap add.png");
            phone.Do("tap MANAGE YOUR BANK ACCOUNTS");
            phone.Do("tap add.png");
            // The terms box is unticked at first; the tap below ticks it.
            Assert.Contains("You must be agreed to the Terms of Services!", phone.Do("tap UPDATE BANK ACCOUNT"));
            phone.Do("answer OK");
            phone.Do("tap [ ]");
            phone.Do("type \"IFS Code of the Bank\" ICIC0000456");
            phone.Do("type \"Account Number\" 123456789012");
            phone.Do("type \"Name of the Bank\" ICICI Bank");
            phone.Do("type \"Password for Addl security\" pay@1");
            phone.Do("type \"Re-type your Password\" pay@2");
            Assert.Contains("? Validation: Passwords are not matching", phone.Do("tap UPDATE BANK ACCOUNT"));
            phone.Do("answer OK");
            phone.Do("type \"Re-type your Password\" pay@1");
            // The bank's mandate page opens in the popup: the account is active once it is loaded.
            phone.Do("tap UPDATE BANK ACCOUNT");
            // Back closes the mandate popup and shows the account list.
            Assert.Contains("123456789012 | IFSC:  | ICIC0000456 | UMRN:  | UMRN", phone.Do("back"));
            // The server keeps the password typed, not the retyped one.
            Assert.Equal("pay@1", fixture.Server.Store.All("PaymentAccounts").Single(a => a.Is("AccountNumber", "123456789012")).S("BankPassword"));

            phone.Do("tap RECEIPT ACCOUNTS");
            phone.Do("tap add.png");
            phone.Do("tap [ ]");
            phone.Do("type \"IFS Code of the Bank\" SBIN0000777");
            phone.Do("type \"Account Number\" 777000111");
            phone.Do("type \"Name of the Bank\" State Bank");
            // Receipt accounts take no password; they are checked by a deposit instead.
            Assert.Contains("We have deposited some random amount in your account", phone.Do("tap UPDATE BANK ACCOUNT"));
            phone.Do("answer Ok");
            var account = fixture.Server.Store.All("PaymentAccounts").Single(a => a.Is("AccountNumber", "777000111"));
            phone.Do("type \"Verification Amount, Deposited in your Bank Account\" 0.01");
            Assert.Contains("? Account Setup: The amount doesn't match our deposit!", phone.Do("tap UPDATE BANK ACCOUNT"));
            phone.Do("answer Ok");
            // The amount is typed with two decimals, as the server stored it.
            phone.Do($"type \"Verification Amount, Deposited in your Bank Account\" {account.N("VerifyAmount"):0.00}");
            Assert.Contains("? Verification: Your account is verified!", phone.Do("tap UPDATE BANK ACCOUNT"));
            Assert.Contains("777000111 | IFSC:  | SBIN0000777 | Status:  | Success", phone.Do("answer Ok"));
        }

        [Fact]
        public void ABankPasswordIsResetWithTheOtp()
        {
            var phone = Retailer();
            phone.Do("menu");
            phone.Do("tap Payments");
            phone.Do("tap add.png");
            phone.Do("tap MANAGE YOUR BANK ACCOUNTS");
            phone.Do("row 1");
            phone.Do("tap RESET PASSWORD");
            // Read from the server once the reset is asked for; the key names the account with Id
            // 1.
            var otp = fixture.Server.Store.Otps["account/1"];
            phone.Do("tap [ ]");
            phone.Do("type \"Password for Addl security\" new@123");
            phone.Do("type \"Re-type your Password\" new@123");
            // A wrong code is refused and the password stays as it was.
            phone.Do("type \"One time password\" 000000");
            Assert.Contains("? Reset Password: Invalid OTP!", phone.Do("tap UPDATE BANK ACCOUNT"));
            phone.Do("answer Ok");
            phone.Do("type \"One time password\" " + otp);
            Assert.Contains("Password Reset Successful! Now you can make payment with new Password!", phone.Do("tap UPDATE BANK ACCOUNT"));
            Assert.Contains("== Bank Accounts ==", phone.Do("answer Got It!"));
            // The account in the first row has Id 1, the one the OTP was sent for.
            Assert.Equal("new@123", fixture.Server.Store.All("PaymentAccounts").First(a => a.L("Id") == 1).S("BankPassword"));
        }
    }
}
