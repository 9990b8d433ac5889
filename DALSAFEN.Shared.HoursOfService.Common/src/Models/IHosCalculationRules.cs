using System;
using System.Collections.Generic;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Defines the available options for controlling hours-of-service calculations.
    /// </summary>
    public interface IHosCalculationRules
    {

        /// <summary>
        /// If set, specifies an exemption that is automatically logged at the beginning of driving activity.
        /// </summary>
        HosDefaultLoggingExemption? ExemptLogTypeId { get; }

        /// <summary>
        /// Gets the number of days in a work week.
        /// </summary>
        /// <returns>The duration in fixed days.</returns>
        int WeekDurationDays { get; }

        /// <summary>
        /// Gets the maximum on-duty (driving or not) hours in a duty work cycle.
        /// </summary>
        int MaxOnDutyHoursPerCycle { get; }

        /// <summary>
        /// Gets the maximum allowed driving hours in a shift.
        /// </summary>
        /// <returns>If specified, the time in hours.</returns>
        int MaxDrivingHoursPerShift { get; }

        /// <summary>
        /// Gets the maximum allowed duty hours in a shift.
        /// </summary>
        /// <returns>If specified, the time in hours.</returns>
        int MaxDutyHoursPerShift { get; }

        /// <summary>
        /// Gets the time required to reset shift hours after taking a mandatory shift reset break.
        /// </summary>
        /// <returns>If specified, the time in hours.</returns>
        int MinShiftResetHours { get; }

        /// <summary>
        /// Gets the number of on-duty (driving or not) hours before a mandatory driving rest break must be taken.
        /// </summary>
        /// <returns>If specified, the number of hours.</returns>
        int? MaxDutyHoursBeforeRest { get; }

        /// <summary>
        /// Gets the amount of time, in minutes, of required rest break necessary in a duty cycle.
        /// </summary>
        /// <returns>If specified, the time in minutes.</returns>
        int? MandatoryBreakMinutes { get; }

        /// <summary>
        /// Gets the minimum amount of time, in hours, that needs to pass before reinstating the duty cycle.
        /// </summary>
        int? MinCycleResetHours { get; }

        /// <summary>
        /// Gets the minimum hours required to be logged as a sleeper berth event to qualify as a valid provision.
        /// </summary>
        int? MinConsecutiveSleeperBerthTimeForProvision { get; }

        /// <summary>
        /// Gets the combined hours that must be spent in Off Duty or Sleeper Berth status to qualify as a valid provision.
        /// </summary>
        int? MinCombinedOffDutyTimeForProvision { get; }

        /// <summary>
        /// Gets a value indicating whether time logged in On Duty state contributes toward rest break time.
        /// </summary>
        /// <returns>True if On Duty time contributes toward rest break(s).</returns>
        bool OnDutyCountsForRest { get; }

        /// <summary>
        /// Gets a value indicating whether a sleeper berth provision is allowed.
        /// </summary>
        /// <returns>True if a sleeper berth provision is allowed.</returns>
        bool AllowSleeperBerthProvision { get; }

        /// <summary>
        /// Gets a value indicating whether to exclude off-duty and sleeper berth time from the shift calculation.
        /// </summary>
        /// <returns>True if off-duty or sleeper berth time logged should be excluded from the shift calculation.</returns>
        bool ExcludeOffDutyAndSleeperBerthFromShift { get; }

        /// <summary>
        /// Gets list of statuses that contribute toward rest breaks.
        /// </summary>
        IEnumerable<HosOperatorDutyStatus> RestBreakStatuses { get; }

        /// <summary>
        /// Gets list of statuses that contribute toward shift reset required breaks.
        /// </summary>
        IEnumerable<HosOperatorDutyStatus> ShiftResetStatuses { get; }

        /// <summary>
        /// Gets list of statuses that contribute toward cycle reset required breaks.
        /// </summary>
        IEnumerable<HosOperatorDutyStatus> CycleResetStatuses { get; }

        /// <summary>
        /// Gets list of statuses that are considered to be on-duty for the operator.
        /// </summary>
        IEnumerable<HosOperatorDutyStatus> OnDutyStatuses { get; }

        /// <summary>
        /// Gets the list of statuses that contribute to calculating the total drive time of the present duty cycle used when determining if a rest break is required.
        /// </summary>
        IEnumerable<HosOperatorDutyStatus> RequiresRestBreakStatuses { get; }

        /// <summary>
        /// Gets the time zone on which to base calculations.
        /// </summary>
        TimeZoneInfo TimeZoneInfo { get; }
    }
}
