using Xamarin.Essentials;

namespace CRM.CrossDevice
{
    /// <summary>
    /// Whether the phone can reach the internet now.
    /// </summary>
    public sealed class CrossConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;
    }
}
