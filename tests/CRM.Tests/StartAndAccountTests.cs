using StandIn.Server;
using Xunit;

namespace CRM.Tests
{
    /// <summary>Start-up and the account jobs, acted out on the phone: permissions, sign in per user kind, the stored
    /// sign-in, the database restore, passwords (OTP reset, forced and menu change), sign up, profile and settings.</summary>
    [Collection("Phone")]
    public class StartAndAccountTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture fixture;
        Store Store => fixture.Server.Store;

        public StartAndAccountTests(ServerFixture fixture) { this.fixture = fixture; }

        /// <summary>The app starts again on the same phone.</summary>
        internal static Launcher.Phone Restart(ServerFixture fixture, string deepLink = null) => Session.Start(fixture, deepLink, StandIn.Phone.StorageDir);

        static string[] Menu(Launcher.Phone phone)
        {
            phone.Do("menu");
            // Each menu row becomes its texts joined by spaces.
            return phone.Screen().Items.Where(i => i.Kind == "row").Select(i => string.Join(" ", i.Texts)).ToArray();
        }

        [Fact]
        public void WithoutThePhonePermissionTheAppSaysWhyAndCloses()
        {
            // Session.Start is not used, so the prompts are answered by hand: the first permission
            // is allowed and the next denied.
            var phone = Launcher.Phone.Start(fixture.Server.Url + "/", Directory.CreateTempSubdirectory("crm-phone").FullName, null);
            phone.Do("answer Allow");
            Assert.Contains("? Permissions: This app needs storage, location, phone, sms permissions!", phone.Do("answer Deny"));
            Assert.True(phone.Activity.IsFinishing);
            Assert.DoesNotContain("[LoginPage]", phone.Screen().ToString());
        }

        /// <summary>The launcher run by hand on the phone's storage, as README starts it: a new process each time.</summary>
        string Launch(string data, string commands)
        {
            // A separate launcher process holds nothing of the earlier run in memory, so only what
            // was written to the data directory carries over.
            var launcher = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet",
                $"\"{typeof(Launcher.Phone).Assembly.Location}\" --server {fixture.Server.Url}/ --data {data}") { RedirectStandardInput = true, RedirectStandardOutput = true });
            // Closing input ends the command list. Output is read to the end before WaitForExit,
            // so a full output pipe cannot stall the launcher.
            launcher.StandardInput.Write(commands);
            launcher.StandardInput.Close();
            var output = launcher.StandardOutput.ReadToEnd();
            launcher.WaitForExit();
            return output;
        }

        [Fact]
        public void PermissionsAllowedOnAPhoneAreNotAskedAgainAtItsNextStart()
        {
            var data = Directory.CreateTempSubdirectory("crm-phone").FullName;
            // Two permission prompts are allowed on this first start.
            Assert.Contains("? Permission:", Launch(data, "answer Allow\nanswer Allow\nquit\n"));
            var again = Launch(data, "wait 3\nquit\n");
            Assert.DoesNotContain("? Permission", again);
            Assert.Contains("[LoginPage]", again);
        }

        [Fact]
        public void ACrashEndsTheAppAndItsHandlersWriteTheCrashLog()
        {
            var data = Directory.CreateTempSubdirectory("crm-phone").FullName;
            Launch(data, "answer Allow\nanswer Allow\nwait 3\nquit\n");
            var db = Directory.GetFiles(data, "Prompt.db", SearchOption.AllDirectories).Single();
            // A corrupt Prompt.db makes the next start fail.
            File.WriteAllText(db, "not a database");
            var crashed = Launch(data, "wait 3\ntap Sign In\n");
            Assert.Contains("! the app stopped", crashed);
            // The app stops before the tap command is read, so the command is never echoed.
            Assert.DoesNotContain("> tap Sign In", crashed);
            // Fatal.log is written beside Prompt.db.
            Assert.Contains("file is not a database", File.ReadAllText(Path.Combine(Path.GetDirectoryName(db), "Fatal.log")));
        }

        [Theory]
        [InlineData("Retailer", "newlife", "ret@789", null, "New Life Medicals", "Bounced Products|Prescriptions|My Profile", "Receipts|Settings")]
        [InlineData("Distributor", "pharmalink", "dist@456", null, "Pharma Link Agencies", "Receipts|Payments|Settings|My Profile", "Bounced Products|Prescriptions")]
        [InlineData("Salesman", "anil", "sales@456", "medsupply", "Anil Patil", "Receipts", "Payments|Settings|My Profile")]
        public void EachKindSignsInToItsWorkspaceAndGetsItsMenu(string kind, string user, string password, string workspace, string name, string has, string hasNot)
        {
            var phone = Session.SignIn(fixture, kind, user, password, workspace);
            var menu = Menu(phone);
            Assert.Contains(name, phone.Screen().ToString());
            Assert.All(has.Split('|'), entry => Assert.Contains(entry, menu));
            Assert.All(hasNot.Split('|'), entry => Assert.DoesNotContain(entry, menu));
            // Whatever the kind, the menu always ends with these four entries in this order.
            Assert.Equal(new[] { "Backup & Email", "Notifications", "About", "Logout" }, menu.TakeLast(4));
            // The push token reaches the server with the sign-in.
            Assert.Equal(Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Token, Store.FindUser(workspace ?? user, user).S("Token"));
        }

        [Fact]
        public void AWrongPasswordOrAnotherWorkspaceFailsTheSignIn()
        {
            var phone = Session.Start(fixture);
            phone.Do("pick whoami Salesman");
            phone.Do("type workspace pharmalink");
            phone.Do("type username anil");
            phone.Do("type password sales@456");
            Assert.Contains("? Login Failed: Invalid Workspace, Username or Password!", phone.Do("tap Sign In"));
            phone.Do("answer Ok");
            phone.Do("type workspace medsupply");
            phone.Do("type password sales@4567");
            Assert.Contains("? Login Failed:", phone.Do("tap Sign In"));
            phone.Do("answer Ok");
            Assert.Contains("[LoginPage]", phone.Screen().ToString());
            // A failed sign-in leaves no signed-in user.
            Assert.Null(CRMApp.User);
        }

        [Fact]
        public void AStoredUserOpensTheMainPageAndTheSignInIsRefreshedBehind()
        {
            Session.SignIn(fixture, "Retailer", "carechemist", "ret@456");
            var account = Store.FindUser("carechemist", "carechemist");
            // The name is changed on the server after the stored sign-in; the restart must show
            // the new name.
            account.Set("Name", "Care Chemist & Co");
            var phone = Restart(fixture);
            Assert.Contains("== Dashboard ==", phone.Screen().ToString());
            Assert.Equal("Care Chemist & Co", CRMApp.User.Name);

            // When the server asks for a new password, the stored one is dropped: the next start asks to sign in.
            account.Set("ChangePasswordOnLogon", true);
            // This start finds the flag set. The flag is cleared before the next start, so the
            // login page there comes from the dropped sign-in alone.
            Restart(fixture);
            account.Set("ChangePasswordOnLogon", false);
            Assert.Contains("[LoginPage]", Restart(fixture).Screen().ToString());
        }

        [Fact]
        public void ABackupMadeByBackupAndEmailIsRestoredWhenTheDatabaseIsLost()
        {
            var phone = Session.SignIn(fixture, "Retailer", "citypharmacy", "ret@123");
            phone.Do("menu");
            phone.Do("tap \"Backup & Email\"");
            var mail = StandIn.Phone.Outside.Last();
            Assert.Contains("android.intent.extra.SUBJECT=App Backup (Metro Connect)", mail);
            Assert.Contains("Username: citypharmacy", mail);
            Assert.EndsWith(".fileprovider/files/LiveCommerce.db", mail);
            phone.Do("menu");
            Assert.Contains("Coming Soon!", phone.Do("tap Notifications"));
            phone.Do("menu");
            Assert.Contains("Coming Soon!", phone.Do("tap About"));

            var db = CRMApp.dbPath;
            // With the database file gone, the next start offers the restore.
            File.Delete(db);
            phone = Restart(fixture);
            Assert.Contains("? Restore Database: Would you like to Restore Backup Database ?  [NO] [YES]", phone.Screen().ToString());
            phone.Do("answer NO");
            Assert.Contains("[LoginPage]", phone.Do("wait 3"));

            // The database is deleted again so the next start finds it lost once more.
            File.Delete(db);
            phone = Restart(fixture);
            phone.Do("answer YES");
            Assert.Contains("== Dashboard ==", phone.Do("wait 3"));
            Assert.Equal("citypharmacy", CRMApp.User.Username);
        }

        [Fact]
        public void AForgottenPasswordIsResetWithTheOtpAndItsChecks()
        {
            var phone = Session.Start(fixture);
            phone.Do("tap \"Forgot Password ?\"");
            phone.Do("pick picker Distributor");
            phone.Do("type \"Your Username\" pharmalink");
            Assert.Contains("Email / Mobile is Required!", phone.Do("tap \"REQUEST OTP\""));
            phone.Do("answer OK");
            phone.Do("type \"Mobile Number\" 9820000002");
            phone.Do("tap \"REQUEST OTP\"");
            phone.Do("type Password pl@new1");
            phone.Do("type \"Re-type Password\" pl@new2");
            Assert.Contains("Password and Retyped Password doesn't match!", phone.Do("tap \"UPDATE PASSWORD\""));
            phone.Do("answer OK");
            phone.Do("type \"Re-type Password\" pl@new1");
            // The OTP is the one the server store issued for pharmalink.
            phone.Do("type \"One time Password\" " + Store.Otp("pharmalink", "pharmalink"));
            Assert.Contains("? Success: Password Updated Successful!", phone.Do("tap \"UPDATE PASSWORD\""));
            Assert.Contains("[LoginPage]", phone.Do("answer Ok"));
            Assert.Equal(Store.HashOf("pl@new1"), Store.FindUser("pharmalink", "pharmalink").S("PasswordHash"));
            // The fixture is shared by the class, so the old password is put back for the other
            // pharmalink sign-ins.
            Store.FindUser("pharmalink", "pharmalink").Set("PasswordHash", Store.HashOf("dist@456"));
        }

        [Fact]
        public void TheServerForcesANewPasswordAtTheFirstSignIn()
        {
            var phone = Session.Start(fixture);
            phone.Do("pick whoami Retailer");
            phone.Do("type username freshstart");
            phone.Do("type password start@1");
            Assert.Contains("== UPDATE PASSWORD ==", phone.Do("tap Sign In"));
            phone.Do("type Password fs@2");
            Assert.Contains("Retyped Password is Required!", phone.Do("tap \"UPDATE PASSWORD\""));
            phone.Do("answer OK");
            phone.Do("type \"Re-type Password\" fs@2");
            phone.Do("tap \"UPDATE PASSWORD\"");
            Assert.Contains("== Dashboard ==", phone.Do("answer Ok"));
            Assert.Equal(Store.HashOf("fs@2"), Store.FindUser("freshstart", "freshstart").S("PasswordHash"));
            Assert.False(Store.FindUser("freshstart", "freshstart").B("ChangePasswordOnLogon"));
        }

        [Fact]
        public void ChangePasswordFromTheMenuThenLogoutAndSignInWithTheNewOne()
        {
            var phone = Session.SignIn(fixture, "Salesman", "ravi", "sales@123", "medsupply");
            phone.Do("menu");
            phone.Do("tap \"Change Password\"");
            // A wrong old password is tried first; the new ones stay typed for the retry.
            phone.Do("type \"Old Password\" sales@000");
            phone.Do("type \"New Password\" rv@1");
            phone.Do("type \"Re-type Password\" rv@1");
            Assert.Contains("Old Password is Wrong!", phone.Do("tap \"UPDATE PASSWORD\""));
            phone.Do("answer OK");
            phone.Do("type \"Old Password\" sales@123");
            Assert.Contains("Password Updated Successful!", phone.Do("tap \"UPDATE PASSWORD\""));
            phone.Do("answer Ok");
            phone.Do("menu");
            Assert.Contains("[LoginPage]", phone.Do("tap Logout"));
            Assert.Contains("[LoginPage]", Restart(fixture).Screen().ToString());

            phone.Do("pick whoami Salesman");
            phone.Do("type workspace medsupply");
            phone.Do("type username ravi");
            phone.Do("type password rv@1");
            Assert.Contains("== Dashboard ==", phone.Do("tap Sign In"));
            // The old password is put back for other sign-ins as ravi in this class.
            Store.FindUser("medsupply", "ravi").Set("PasswordHash", Store.HashOf("sales@123"));
        }

        [Fact]
        public void SignUpAsksForTheVerificationCodeThenGivesTheUsername()
        {
            var phone = Session.Start(fixture);
            phone.Do("tap \"Sign Up\"");
            // An empty form is refused starting with the company name.
            Assert.Contains("Enter proper Company/Firm/Organization name", phone.Do("tap \"REQUEST OTP\""));
            phone.Do("answer OK");
            phone.Do("type \"Name of the Company/Firm/Organization\" Green Cross Pharmacy");
            phone.Do("type \"City of your workplace\" Pune");
            phone.Do("type \"Mobile number\" 9890000777");
            phone.Do("type \"Permanent Account number\" AAGCG777");
            // An eight-character PAN is refused; the ten-character one below is accepted.
            Assert.Contains("Invalid PAN", phone.Do("tap \"REQUEST OTP\""));
            phone.Do("answer OK");
            phone.Do("type \"Permanent Account number\" AAGCG7777K");
            phone.Do("tap \"REQUEST OTP\"");
            phone.Do("type \"Verification Code\" 000");
            Assert.Contains("Please enter correct OTP!", phone.Do("tap \"SUBMIT DETAILS\""));
            phone.Do("answer Ok");
            // Sign-up OTPs are kept under "signup/" plus the mobile number.
            phone.Do("type \"Verification Code\" " + Store.Otps["signup/9890000777"]);
            Assert.Contains("? Sign Up: Sign Up successful and your Username is: greencrossph", phone.Do("tap \"SUBMIT DETAILS\""));
            Assert.Contains("[LoginPage]", phone.Do("answer Ok"));
            Assert.Equal("Pune", Store.FindUser("greencrossph", "greencrossph").S("City"));
        }

        [Fact]
        public void MyProfileIsSavedAndMyLocationUpdated()
        {
            var phone = Session.SignIn(fixture, "Distributor", "medsupply", "dist@123");
            phone.Do("menu");
            phone.Do("tap \"My Profile\"");
            phone.Do("tap \"ADDL DETAILS\"");
            phone.Do("type \"Address of your workplace\" 14 Market Yard");
            // The address alone is refused until a correct phone number is typed.
            Assert.Contains("Enter correct Phone number", phone.Do("tap \"UPDATE PROFILE\""));
            phone.Do("answer OK");
            phone.Do("type \"Phone number\" 02025500009");
            Assert.Contains("Profile Updated Successfully!", phone.Do("tap \"UPDATE PROFILE\""));
            phone.Do("answer Ok");
            var account = Store.FindUser("medsupply", "medsupply");
            Assert.Equal(("14 Market Yard", "02025500009"), (account.S("Address1"), account.S("Phone")));

            phone.Do("tap LOCATION");
            // The phone's position is set before the update reads it.
            phone.Do("gps 18.61 73.71");
            Assert.Contains("Your Location updated successful!", phone.Do("tap \"UPDATE MY LOCATION\""));
            Assert.Equal((18.61, 73.71), (account.N("Latitude"), account.N("Longitude")));
        }

        [Fact]
        public void TheDistributorsSettingsAreReadAndSaved()
        {
            var phone = Session.SignIn(fixture, "Distributor", "pharmalink", "dist@456");
            phone.Do("menu");
            // pharmalink's stock switch starts off.
            Assert.Contains("switch showStocktoCustomers: off", phone.Do("tap Settings"));
            phone.Do("tap showStocktoCustomers");
            phone.Do("tap showPricestoCustomers");
            Assert.Contains("Settings Updated Successful!", phone.Do("tap \"UPDATE SETTINGS\""));
            var settings = Store.Settings("pharmalink");
            Assert.True(settings.B("ShowStocktoCustomers"));
            // The price switch is stored as DoNotShowPricetoCustomers, which the tap turns true.
            Assert.True(settings.B("DoNotShowPricetoCustomers"));
            // ShowStocktoSalesman was not tapped here, and after the save it is true.
            Assert.True(settings.B("ShowStocktoSalesman"));
        }
    }
}
