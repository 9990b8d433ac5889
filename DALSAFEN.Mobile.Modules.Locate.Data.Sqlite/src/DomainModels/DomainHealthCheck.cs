/*
 * Holds health check values as settable properties for IHealthCheck, with no logic of its own. It
 * keeps both LastLocationTimestamp and Timestamp, and LastUploadedTimestamp is nullable. The table
 * row that the connection provider seeds sets that upload time to DateTimeOffset.MinValue rather
 * than leaving it empty.
 */
using System;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels;
using Xamarin.CommunityToolkit;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.DomainModels
{
    internal class DomainHealthCheck : IHealthCheck
    {
        public int Id { get; set; }

        public double? Accuracy { get; set; }

        public double? Altitude { get; set; }

        public int? BatteryPercent { get; set; }

        public double? Heading { get; set; }

        public DateTimeOffset LastLocationTimestamp { get; set; }

        public DateTimeOffset? LastUploadedTimestamp { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public MovingState? Moving { get; set; }

        public double? Speed { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public bool Uploaded { get; set; }

        public int UserId { get; set; }

        public double? VerticalAccuracy { get; set; }
    }
}
