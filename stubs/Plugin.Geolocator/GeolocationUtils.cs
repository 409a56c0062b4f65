// Stand-in for Plugin.Geolocator's conversion of an Android location fix into its Position.
using System;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class GeolocationUtils
    {
        public static Position ToPosition(Android.Locations.Location location)
        {
            return new Position
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(location.Time),
            };
        }
    }
}
