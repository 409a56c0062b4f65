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

    /// <summary>The phone with the app started against the fixture's server, as a user starts it, and signed in.</summary>
    static class Session
    {
        /// <summary>Starts the app on a new phone (its own storage) or again on the phone whose storage is given, allows the
        /// permissions it asks for and waits out the splash screen.</summary>
        public static Launcher.Phone Start(ServerFixture fixture, string deepLink = null, string dataDir = null)
        {
            // A new process of the app: nothing the earlier one held in memory is left.
            _ = CRMApp.db?.CloseAsync();
            (CRMApp.db, CRMApp.User, CRMApp.dbPath) = (null, null, null);
            _ = CRM.CrossDevice.CrossGeolocator.Current.StopListeningAsync();
            var phone = Launcher.Phone.Start(fixture.Server.Url + "/", dataDir ?? Directory.CreateTempSubdirectory("crm-phone").FullName, deepLink);
            while (phone.Screen().Prompts.LastOrDefault()?.Title == "Permission") phone.Do("answer Allow");
            phone.Do("wait 3");
            return phone;
        }

        /// <summary>Starts the app and signs in on the login page as a user of the given kind (a Salesman also names his workspace).</summary>
        public static Launcher.Phone SignIn(ServerFixture fixture, string kind, string username, string password, string workspace = null, string dataDir = null)
        {
            var phone = Start(fixture, dataDir: dataDir);
            phone.Do("pick whoami " + kind);
            if (workspace != null) phone.Do("type workspace " + workspace);
            phone.Do("type username " + username);
            phone.Do("type password " + password);
            var screen = phone.Do("tap Sign In");
            Assert.Contains("== Dashboard ==", screen);
            return phone;
        }
    }
}
