// Stand-in for Xamarin.Essentials' Connectivity: the phone's network (StandIn.Phone.Online); a change is
// reported on the app's main thread.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;
        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static Connectivity() => StandIn.Phone.OnlineChanged += () =>
        {
            var args = new ConnectivityChangedEventArgs(NetworkAccess);
            if (StandIn.MainLoop.Thread == null) ConnectivityChanged?.Invoke(null, args);
            else StandIn.MainLoop.Post(() => ConnectivityChanged?.Invoke(null, args));
        };

        /// <summary>
        /// Only Internet or None here; Essentials can also report Unknown, Local and
        /// ConstrainedInternet.
        /// </summary>
        public static NetworkAccess NetworkAccess => StandIn.Phone.Online ? NetworkAccess.Internet : NetworkAccess.None;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}
