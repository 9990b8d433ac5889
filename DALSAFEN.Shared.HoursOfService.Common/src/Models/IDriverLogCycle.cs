using System;
using System.Collections.Generic;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Represents a cycle worked with logged shifts.
    /// </summary>
    public interface IDriverLogCycle
    {
        /// <summary>
        /// Gets all event entries, including those in shifts and the cycle reset event if applicable.
        /// </summary>
        IEnumerable<IOperatorDutyStatusEvent> AllEntries { get; }

        /// <summary>
        /// Get all shifts.
        /// </summary>
        /// <returns>The shifts specified in this cycle.</returns>
        IEnumerable<IDriverLogShift> Shifts { get; }

        /// <summary>
        /// Gets the end of the cycle from the configured cycle reset time.
        /// </summary>
        /// <returns>The configured cycle reset time.</returns>
        DateTimeOffset? CycleResetTime { get; }
        /// <summary>
        /// Gets the starting timestamp for this cycle.
        /// </summary>
        DateTimeOffset? Start { get; }

        /// <summary>
        /// Gets the total cycle time which includes on-duty as well as off-duty and sleeper berth time.
        /// </summary>
        /// <returns>Total cycle time.</returns>
        TimeSpan GetCycleTime();

        /// <summary>
        /// Gets the total driving time in this cycle.
        /// </summary>
        /// <returns>The drive time in this duty cycle.</returns>
        TimeSpan? GetTotalDrivingTime();
    }
}
