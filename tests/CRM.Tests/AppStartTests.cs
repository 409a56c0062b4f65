using Xunit;

namespace CRM.Tests
{
    /// <summary>The server and the app started as README says, through the phone's own classes.</summary>
    [Collection("Phone")]
    public class AppStartTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture fixture;
        public AppStartTests(ServerFixture fixture) { this.fixture = fixture; }

        [Fact]
        public void TheAppStartsOnTheLoginScreen()
        {
            var dir = Directory.CreateTempSubdirectory("crm-phone").FullName;
            var phone = Launcher.Phone.Start(fixture.Server.Url + "/", dir, null);
            phone.Do("answer Allow");
            phone.Do("answer Allow");
            var screen = phone.Do("wait 3");
            Assert.Contains("[LoginPage]", screen);
            Assert.Contains("Sign In", screen);
        }
    }
}
