using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// The unassigned drive time of a vehicle since a time.
    /// </summary>
    public class GetUnassignedDriveTimeQuery : IQuery
    {
        public int AssetId { get; set; }
        public DateTimeOffset StartTime { get; set; }
    }
}
