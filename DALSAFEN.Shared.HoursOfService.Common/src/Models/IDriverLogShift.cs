using System;
using System.Collections.Generic;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Represents a shift grouping of driver log events.
    /// </summary>
    public interface IDriverLogShift
    {
        /// <summary>
        /// Gets all event entries, including those in shift reset sections and rest periods.
        /// </summary>
        IEnumerable<IOperatorDutyStatusEvent> AllEntries { get; }
        /// <summary>
        /// Gets the list of valid changed (logged) sections of this shift. This includes shift start/end resets and enclosing rests.
        /// </summary>
        IEnumerable<IDriverLogSection> Sections { get; }

        /// <summary>
        /// Gets a set of exceptions that have been claimed along with an optional annotation for the claim.
        /// </summary>
        IEnumerable<IClaimedShiftDutyException> ClaimedExceptions { get; }

        /// <summary>
        /// Gets a collection of duty exemptions.
        /// </summary>
        IEnumerable<IShiftDutyExemption> DutyExemptions { get; }

        /// <summary>
        /// Gets the first recorded time in this shift.
        /// </summary>
        DateTimeOffset? Start { get; }

        /// <summary>
        /// Gets the last recorded time of this shift.
        /// </summary>
        DateTimeOffset? End { get; }


        /// <summary>
        /// Gets the session status at the start of the shift.
        /// </summary>
        HosLoggingExemption LoggingExemption { get; }

        /// <summary>
        /// Gets the intermediate driving events during the shift.
        /// </summary>
        ICollection<IStatusEvent> IntermediateLogEvents { get; }

        /// <summary>
        /// Gets this shift's duration including all on-duty as well as off-duty and sleeper berth time.
        /// </summary>
        /// <returns>Shift time.</returns>
        TimeSpan? GetShiftTime();

        /// <summary>
        /// Gets the total amount of drive time in this shift.
        /// </summary>
        /// <returns>The total amount of time spent in a driving state in this shift, or null if this shift hasn't ended.</returns>
        TimeSpan? GetTotalDrivingTime();

        /// <summary>
        /// Gets the total amount of time in an on-duty (driving or not) state.
        /// </summary>
        /// <returns>The amount of time spent in an on-duty state.</returns>
        TimeSpan GetTotalOnDutyTime();

        /// <summary>
        /// Gets the first time driving after the supplied start time.
        /// </summary>
        /// <param name="start">The start time to evaluate.</param>
        /// <returns>The first date/time mobile time at least equal to or greater than the supplied start time.</returns>
        DateTimeOffset? GetFirstDrivingTimeAfter(DateTimeOffset start);
    }
}
