using Xunit;

namespace CRM.Tests
{
    /// <summary>The phone with the app started against the fixture's server, as a user starts it, and signed in.</summary>
    static class Session
    {
        /// <summary>Starts the app on a new phone (its own storage), allows the permissions it asks for and waits out the splash screen.</summary>
        public static Launcher.Phone Start(ServerFixture fixture, string deepLink = null, string dataDir = null)
        {
            // A new phone runs a new process of the app: the signed-in user and database it held start empty, and no question
            // an earlier phone left open stays on the screen.
            CRM.CRMApp.User = null;
            CRM.CRMApp.db = null;
            while (StandIn.Phone.Answer(null)) { }
            // This test's thread becomes the new process's main thread, even where an earlier test's phone ran on it
            // (the activity thread attaches only another thread): the app's awaits return to this phone's loop, not to xunit.
            StandIn.MainLoop.Attach();
            var phone = Launcher.Phone.Start(fixture.Server.Url + "/", dataDir ?? Directory.CreateTempSubdirectory("crm-phone").FullName, deepLink);
            // Permissions allowed by an earlier phone of this process stay granted (the stand-in keeps them), so it asks only the others.
            while (phone.Screen().Prompts.Any(p => p.Buttons.Contains("Allow"))) phone.Do("answer Allow");
            phone.Do("wait 3");
            return phone;
        }

        /// <summary>Starts the app and signs in on the login page as a user of the given kind (a Salesman also names his workspace).</summary>
        public static Launcher.Phone SignIn(ServerFixture fixture, string kind, string username, string password, string workspace = null)
        {
            var phone = Start(fixture);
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
