/*
 * A timestamped vehicle position with optional altitude, heading and speed; latitude and longitude
 * are decimals and may also be null.
 */
using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IHosVehicleLocation
    {
        double? Altitude { get; set; }
        double? Heading { get; set; }
        decimal? Longitude { get; set; }
        decimal? Latitude { get; set; }
        DateTimeOffset Timestamp { get; set; }
        double? Speed { get; set; }
    }
}
