using CRM.Helpers;
using Xunit;

namespace CRM.Tests
{
    /// <summary>The great-circle distance the delivery and companion screens sort and show by.</summary>
    public class DistanceTests
    {
        [Theory]
        [InlineData(12.97, 77.59, 12.97, 77.59, 0)]
        [InlineData(0, 0, 1, 0, 111.19)]
        [InlineData(12.9716, 77.5946, 13.0827, 80.2707, 290.2)]
        [InlineData(0, 0, 0, 180, 20015.09)]
        public void HaversineGivesKilometres(double lat1, double lon1, double lat2, double lon2, double km)
        {
            Assert.Equal(km, Haversine.GetDistanceKM(new LatLon(lat1, lon1), new LatLon(lat2, lon2)), 1);
        }
    }
}
