using System;

namespace CRM.Helpers
{
	/// <summary>
	/// A helper class with a convenience method for calculating the distance between the two GPS coordinates in kilometers
	/// </summary>
	public static class Haversine
	{
		/// <summary>
		/// The average radius of the earth in kilometers
		/// </summary>
		const double EARTH_RADIUS_KM = 6371.0;

		/// <summary>
		/// Converts the inut to radians.
		/// </summary>
		/// <returns>The rad.</returns>
		/// <param name="input">Input.</param>
		private static double ToRad(double input)
		{
			return input * (Math.PI / 180.0);
		}

		/// <summary>
		/// Calculates the distance between the two GPS coordinates in kilometers.
		/// </summary>
		/// <returns>The distance km.</returns>
		/// <param name="point1">Point1.</param>
		/// <param name="point2">Point2.</param>
		public static double GetDistanceKM(LatLon point1, LatLon point2)
		{
			// Inputs are in degrees. Only the differences and the two latitudes are converted to
			// radians. For example, one degree of latitude gives about 6371 × π/180 ≈ 111.19 km.
			var lat = ToRad(point2.Latitude - point1.Latitude);
			var lon = ToRad(point2.Longtitude - point1.Longtitude);

			double a = Math.Pow(Math.Sin(lat / 2), 2) + Math.Cos(ToRad(point1.Latitude)) * Math.Cos(ToRad(point2.Latitude)) * Math.Pow(Math.Sin(lon / 2), 2);

			// c is the central angle, from 0 to π. The distance therefore ranges from 0 to about
			// 20015 km.
			double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

			return EARTH_RADIUS_KM * c;
		}
	}
}
