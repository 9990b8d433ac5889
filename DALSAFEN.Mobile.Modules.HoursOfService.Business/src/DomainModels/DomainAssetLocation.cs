/*
 * Adapts a vehicle and a location reading into one vehicle-location record. The constructor copies
 * the reading's accuracy, motion, altitude and heading, and converts latitude and longitude to
 * decimal. Either argument may be null. A missing vehicle gives AssetId 0, and a missing location
 * leaves every copied nullable field null.
 */
using System;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels
{
    internal class DomainAssetLocation : IHosVehicleLocation
    {
        public int AssetId { get; set; }
        public double? Accuracy { get; set; }
        public double? VerticalAccuracy { get; set; }
        public MovingState? Moving { get; set; }
        public double? Altitude { get; set; }
        public double? Heading { get; set; }
        public decimal? Longitude { get; set; }
        public decimal? Latitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public double? Speed { get; set; }


        public DomainAssetLocation(IMotorCarrierVehicle vehicle, ILocation location)
        {
            AssetId = vehicle?.Id ?? 0;
            Accuracy = location?.Accuracy;
            VerticalAccuracy = location?.VerticalAccuracy;
            Moving = location?.Moving;
            Altitude = location?.Altitude;
            Heading = location?.Heading;
            var longitude = location?.Longitude;
            Longitude = (decimal?)longitude;
            var latitude = location?.Latitude;
            Latitude = (decimal?)latitude;
            // Timestamp cannot be null, so a null location falls back to the device's local
            // current time, not UTC.
            Timestamp = location?.Timestamp ?? DateTimeOffset.Now;
        }

    }
}
