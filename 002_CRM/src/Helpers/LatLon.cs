namespace CRM.Helpers
{
	/// <summary>
	/// Represents a GPS coordinate with Latitude and Longtitude
	/// </summary>
	public struct LatLon
	{
		/// <summary>
		/// Latitude.
		/// </summary>
		public double Latitude;

		/// <summary>
		/// Longtitude.
		/// </summary>
		public double Longtitude;

		/// <summary>
		/// Both values are in degrees, as GetDistanceKM expects. No range check is done.
		/// </summary>
		public LatLon(double latitude, double longtitude)
		{
			Latitude = latitude;
			Longtitude = longtitude;
		}
	}
}
