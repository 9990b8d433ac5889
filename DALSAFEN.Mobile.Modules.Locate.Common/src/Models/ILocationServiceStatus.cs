/*
 * Snapshot of location service availability and permission at a point in time, with location and
 * battery; only UploadedTimestamp is settable and nullable.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Models
{
    public interface ILocationServiceStatus
    {
        bool ServiceEnabled { get; }
        bool FullPermissionGiven { get; }
        DateTimeOffset Timestamp { get; }
        DateTimeOffset? UploadedTimestamp { get; set; }
        ILocation Location { get; }
        int BatteryLevel { get; }
    }
}
