using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Plugin.Geolocator.Abstractions;
using Application = Android.App.Application;

namespace CRM.CrossDevice
{
    /// <summary>
    /// The phone's GPS through Android's LocationManager: the current position, and position
    /// updates while listening.
    /// </summary>
    public sealed class CrossGeolocator
    {
        public static CrossGeolocator Current { get; } = new CrossGeolocator();

        /// <summary>
        /// The same request code and intent on every start, with UpdateCurrent, give the same
        /// PendingIntent.
        /// </summary>
        const int requestCode = 12;
        PendingIntent updates;

        static LocationManager Manager => (LocationManager)Application.Context.GetSystemService(Context.LocationService);

        public bool IsGeolocationAvailable => Application.Context.PackageManager.HasSystemFeature(PackageManager.FeatureLocationGps);

        public bool IsGeolocationEnabled => Manager.IsProviderEnabled(LocationManager.GpsProvider);

        /// <summary>
        /// Listening means holding the PendingIntent; stopping drops it.
        /// </summary>
        public bool IsListening => updates != null;

        public event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>
        /// location.Time is in milliseconds since the Unix epoch, in UTC.
        /// </summary>
        static Position ToPosition(Location location) => new Position
        {
            Latitude = location.Latitude,
            Longitude = location.Longitude,
            Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(location.Time)
        };

        /// <summary>
        /// Waits for a fix until the timeout (none: only what the GPS has now), then gives up
        /// with a TaskCanceledException.
        /// </summary>
        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            // With no timeout, end is now, so there is one try and a missing fix throws at once.
            var end = DateTime.UtcNow + (timeout ?? TimeSpan.Zero);
            Location location;
            // Only the last known GPS fix is read, polled every 250 ms until one exists.
            while ((location = Manager.GetLastKnownLocation(LocationManager.GpsProvider)) == null)
            {
                if (DateTime.UtcNow >= end) throw new TaskCanceledException("No position: GPS is off");
                await Task.Delay(250);
            }
            return ToPosition(location);
        }

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false)
        {
            // A start while listening returns false and keeps the first settings.
            if (IsListening) return Task.FromResult(false);
            var intent = new Intent(Application.Context, typeof(LocationReceiver));
            updates = PendingIntent.GetBroadcast(Application.Context, requestCode, intent, PendingIntentFlags.UpdateCurrent);
            // The time in milliseconds and the distance in metres are the least spacing between
            // updates.
            Manager.RequestLocationUpdates((long)minimumTime.TotalMilliseconds, (float)minimumDistance, new Criteria { Accuracy = Accuracy.Fine }, updates);
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            if (!IsListening) return Task.FromResult(false);
            updates.Cancel();
            // Cleared after the cancel, so IsListening turns false and a new start is allowed.
            updates = null;
            return Task.FromResult(true);
        }

        /// <summary>Opens the phone's location settings, where the user turns the GPS on.</summary>
        public Task<bool> OpenSettingsAsync()
        {
            var intent = new Intent("android.settings.LOCATION_SOURCE_SETTINGS");
            // Starting an activity from the application context needs NewTask.
            intent.SetFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
            return Task.FromResult(true);
        }

        /// <summary>Gets the location updates LocationManager sends while listening.</summary>
        sealed class LocationReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                // Broadcasts without a location extra are ignored.
                if (intent.GetParcelableExtra(LocationManager.KeyLocationChanged) is Location location)
                    Current.PositionChanged?.Invoke(Current, new PositionEventArgs(ToPosition(location)));
            }
        }
    }
}
