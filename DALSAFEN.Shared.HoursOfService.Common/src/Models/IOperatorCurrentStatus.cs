namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Represents an operators HOS status for the current day.
    /// </summary>
    public interface IOperatorCurrentStatus
    {
        /// <summary>
        /// Gets the current day's resting timer.
        /// </summary>
        Countdown RestingTimer { get; }

        /// <summary>
        /// Gets the hours left to reset the shift.
        /// </summary>
        Countdown ShiftResetTimer { get; }

        /// <summary>
        /// Gets the hours left to reset the cycle.
        /// </summary>
        Countdown CycleResetTimer { get; }
        /// <summary>
        /// Gets the total drive time allowed between required rest breaks.
        /// </summary>
        Countdown RestRequiredTimer { get; }

        /// <summary>
        /// Gets the total available shift time.
        /// </summary>
        Countdown ShiftTimer { get; }

        /// <summary>
        /// Gets the total available driving time for this shift.
        /// </summary>
        Countdown DrivingTimer { get; }

        /// <summary>
        /// Gets the total available time during this duty cycle.
        /// </summary>
        Countdown CycleTimer { get; }

        /// <summary>
        /// Gets the collection of active exceptions (claimed).
        /// </summary>
        System.Collections.Generic.IEnumerable<IHosRuleException> ActiveExceptions { get; }

        /// <summary>
        /// Gets duty exemption.
        /// </summary>
        IShiftDutyExemption ActiveDutyExemption { get; }

        /// <summary>
        /// Gets the source cycle for this status.
        /// </summary>
        IDriverLogCycle SourceCycle { get; }
    }
}
