/*
 * Carries one device location reading as an IDeviceStatus whose Moving state can be set, and
 * Uploaded always reads false. The remove handler deletes rows only by the Id of this type. The
 * location service status query fills its Location with an instance mapped by AutoMapper.
 */
using System;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels;
using Xamarin.CommunityToolkit;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.DomainModels
{
    internal class DomainDeviceStatus : IDeviceStatus, IEditableMovingState
    {
        public int Id { get; set; }

        public int? BatteryPercent { get; set; }

        public int UserId { get; set; }

        public double? Accuracy { get; set; }

        public double? Altitude { get; set; }

        public double? Heading { get; set; }

        public double Longitude { get; set; }

        public double Latitude { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public bool Uploaded => false;

        public double? Speed { get; set; }

        public double? VerticalAccuracy { get; set; }

        public MovingState? Moving { get; set; }
    }
}
