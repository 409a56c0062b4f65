// Stand-in for Mono.Android's Android.Locations: the location manager reports the position the phone was given
// (StandIn.Phone.Position; none while GPS is off) and sends location updates as the phone moves.
using System;
using Android.App;
using Android.Content;
using StandIn;

namespace Android.Locations
{
    public enum Accuracy { NoRequirement = 0, Fine = 1, Coarse = 2 }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
    }

    public class Location : Java.Lang.Object, Android.OS.IParcelable
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>UTC milliseconds since 1970.</summary>
        public long Time { get; set; }

        public float DistanceTo(Location dest)
        {
            const double r = 6371000;
            double rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(rad(dest.Latitude - Latitude) / 2), 2)
                + Math.Cos(rad(Latitude)) * Math.Cos(rad(dest.Latitude)) * Math.Pow(Math.Sin(rad(dest.Longitude - Longitude) / 2), 2);
            return (float)(2 * r * Math.Asin(Math.Sqrt(a)));
        }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string KeyLocationChanged = "location";

        internal LocationManager() { }

        public virtual bool IsProviderEnabled(string provider) => Phone.Position != null;

        public virtual Location GetLastKnownLocation(string provider)
            => Phone.Position is var (lat, lon)
                ? new Location(GpsProvider) { Latitude = lat, Longitude = lon, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }
                : null;

        /// <summary>Sends the broadcast with the new location (extra "location") when the phone has moved at least
        /// <paramref name="minDistanceM"/>, at most once per <paramref name="minTimeMs"/>.</summary>
        public virtual void RequestLocationUpdates(long minTimeMs, float minDistanceM, Criteria criteria, PendingIntent pendingIntent)
        {
            Location last = null;
            var lastSent = DateTime.MinValue;
            var waiting = false;
            void Check()
            {
                waiting = false;
                var now = GetLastKnownLocation(GpsProvider);
                if (now == null || pendingIntent.Cancelled || (last != null && last.DistanceTo(now) < minDistanceM)) return;
                var due = lastSent.AddMilliseconds(minTimeMs) - DateTime.UtcNow;
                if (due > TimeSpan.Zero) { waiting = true; MainLoop.Post(Check, due); return; }
                last = now;
                lastSent = DateTime.UtcNow;
                pendingIntent.Send(new Intent().PutExtra(KeyLocationChanged, now));
            }
            Phone.PositionChanged += () => { if (!waiting) MainLoop.Post(Check); };
            MainLoop.Post(Check);
        }
    }
}
