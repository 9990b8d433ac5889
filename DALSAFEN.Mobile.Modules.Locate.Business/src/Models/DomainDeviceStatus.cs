using System;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Business.Models
{
    /// <summary>
    /// A device status being built or kept by the business layer; every member is settable so
    /// builders and JSON can fill it.
    /// </summary>
    internal class DomainDeviceStatus : IDeviceStatus, IEditableMovingState
    {
        public int? BatteryPercent { get; set; }

        public int UserId { get; set; }

        public bool Uploaded { get; set; }

        public double? Accuracy { get; set; }

        public double? VerticalAccuracy { get; set; }

        public MovingState? Moving { get; set; }

        public double? Altitude { get; set; }

        public double? Heading { get; set; }

        public double Longitude { get; set; }

        public double Latitude { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public double? Speed { get; set; }
    }
}
