using System;
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// Extends the summary duty day with per-day totals. Drive time is its own bucket and is not
    /// counted in OnDutyTime.
    /// </summary>
    public interface IDutyDayWithDetails : IDutyDay, ISyncModel
    {
        IEnumerable<IMotorCarrierVehicle> Assets { get; }
        IEnumerable<string> Trailers { get; }

        string StartingLocation { get; }

        /// <summary>
        /// Total off duty time
        /// </summary>
        TimeSpan OffDutyTime { get; }

        /// <summary>
        /// Total on duty time, excluding drive time
        /// </summary>
        TimeSpan OnDutyTime { get; }

        /// <summary>
        /// Total drive time
        /// </summary>
        TimeSpan DriveTime { get; }

        /// <summary>
        /// Total sleeper berth time
        /// </summary>
        TimeSpan SleeperBerthTime { get; }

        /// <summary>
        /// Number of log entries behind these totals. Zero means the day has no entries.
        /// </summary>
        int EntryCount { get; }
    }
}
