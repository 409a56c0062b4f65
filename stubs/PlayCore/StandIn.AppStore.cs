// Stand-in for the app store behind Play Core: it has no newer version of the app, unless a test says it has.
namespace StandIn
{
    public static class AppStore
    {
        /// <summary>The version code the store offers; null: no update is available.</summary>
        public static int? AvailableVersionCode { get; set; }
    }
}
