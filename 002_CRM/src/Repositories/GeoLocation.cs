/*
 * Table of location samples. Each row has a time, an optional marker, coordinates, battery and
 * signal readings, a tracking type and a tracker id.
 */
using SQLite;
using System;

namespace CRM.Repositories
{
    [Table("GeoLocations")]
    public class GeoLocation : BaseEntity
    {
        public DateTime? Time { get; set; }

        public string Marker { get; set; }

        public double? Longitude { get; set; }

        public double? Latitude { get; set; }

        public int? ChargePercent { get; set; }

        public int? SignalStrength { get; set; }

        public string TrackingType { get; set; }

        public long? TrackerId { get; set; }

        /// <summary>
        /// Sync and SyncOn are nullable, so a row that has not been synced may hold null rather
        /// than false.
        /// </summary>
        public bool? Sync { get; set; }
        public DateTime? SyncOn { get; set; }
    }
}
