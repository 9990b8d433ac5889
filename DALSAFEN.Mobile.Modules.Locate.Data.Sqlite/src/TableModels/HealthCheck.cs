/*
 * Row type for the HealthCheck table: one location fix with battery, user id and moving state,
 * plus the times of the last location and the last upload. The query handler reads only its first
 * row.
 */
using SQLite;
using System;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels
{
    class HealthCheck
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public double? Accuracy { get; set; }

        public double? Altitude { get; set; }

        public int? BatteryPercent { get; set; }

        public double? Heading { get; set; }

        public DateTimeOffset LastLocationTimestamp { get; set; }

        /// <summary>
        /// Nullable; a HealthCheck mapped from an ILocation leaves it null.
        /// </summary>
        public DateTimeOffset? LastUploadedTimestamp { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// Stores the moving state as an integer, as DeviceStatus does.
        /// </summary>
        public int? Moving { get; set; }

        public double? Speed { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public int UserId { get; set; }

        public double? VerticalAccuracy { get; set; }
    }
}
