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
            var screen = Session.Start(fixture).Screen().ToString();
            Assert.Contains("[LoginPage]", screen);
            Assert.Contains("Sign In", screen);
        }
    }
}
