/*
 * Settable container for one location fix, exposed through ILocation; nothing is computed or
 * validated here, and only Latitude, Longitude and Timestamp are non-nullable, so other readings
 * may be absent.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using System;
using Xamarin.Essentials;

namespace DALSAFEN.Mobile.Modules.Locate.App.Models
{
    public class LocationData : ILocation
    {
        public double? Accuracy { get; set; }

        public double? Altitude { get; set; }

        public double? Heading { get; set; }

        public double Longitude { get; set; }

        public double Latitude { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public double? Speed { get; set; }

        public double? VerticalAccuracy { get; set; }

        public MovingState? Moving { get; set; }
    }
}
