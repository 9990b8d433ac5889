using System;
using System.Collections.Generic;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

/// <summary>
/// Defines the available options for controlling the hours-of-service calculations.
/// </summary>
namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Defines a base class with the available options for controlling hours-of-service calculations.
    /// </summary>
    public abstract class BaseHosCalculationRules : IHosCalculationRules
    {

        /// <summary>
        /// If set, specifies an exemption that is automatically logged at the beginning of driving activity.
        /// </summary>
        public virtual HosDefaultLoggingExemption? ExemptLogTypeId { get; set; }

        /// <summary>
        /// Gets the time zone on which to base calculations.
        /// </summary>
        public virtual TimeZoneInfo TimeZoneInfo { get; set; } = TimeZoneInfo.Utc;

        /// <summary>
        /// Gets the number of days in a work week.
        /// </summary>
        /// <returns>The duration in fixed days.</returns>
        public virtual int WeekDurationDays { get; set; }

        /// <summary>
        /// Gets the maximum on-duty (driving or not) hours in a duty work cycle.
        /// </summary>
      public virtual int  MaxOnDutyHoursPerCycle { get; set; }

        /// <summary>
        /// Gets the maximum allowed driving hours in a shift.
        /// </summary>
        /// <returns>If specified, the time in hours.</returns>
        public virtual int MaxDrivingHoursPerShift { get; set; }

        /// <summary>
        /// Gets the maximum allowed duty hours in a shift.
        /// </summary>
        /// <returns>If specified, the time in hours.</returns>
        public virtual int MaxDutyHoursPerShift { get; set; }

        /// <summary>
        /// Gets the time required to reset shift hours after taking a mandatory shift reset break.
        /// </summary>
        /// <returns>If specified, the time in hours.</returns>
        public virtual int MinShiftResetHours { get; set; }

        /// <summary>
        /// Gets the number of on-duty (driving or not) hours before a mandatory driving rest break must be taken.
        /// </summary>
        /// <returns>If specified, the number of hours.</returns>
        public virtual int? MaxDutyHoursBeforeRest { get; set; }

        /// <summary>
        /// Gets the amount of time, in minutes, of required rest break necessary in a duty cycle.
        /// </summary>
        /// <returns>If specified, the time in minutes.</returns>
        public virtual int? MandatoryBreakMinutes { get; set; }

        /// <summary>
        /// Gets the minimum amount of time, in hours, that needs to pass before reinstating the duty cycle.
        /// </summary>
        public virtual int? MinCycleResetHours { get; set; }

        /// <summary>
        /// Gets the minimum hours required to be logged as a sleeper berth event to qualify as a valid provision.
        /// </summary>
        public virtual int? MinConsecutiveSleeperBerthTimeForProvision { get; set; }

        /// <summary>
        /// Gets the combined hours that must be spent in Off Duty or Sleeper Berth status to qualify as a valid provision.
        /// </summary>
        public virtual int? MinCombinedOffDutyTimeForProvision { get; set; }

        /// <summary>
        /// Gets a value indicating whether time logged in On Duty state contributes toward rest break time.
        /// </summary>
        /// <returns>True if On Duty time contributes toward rest break(s).</returns>
        public virtual bool OnDutyCountsForRest { get; set; }

        /// <summary>
        /// Gets a value indicating whether a sleeper berth provision is allowed.
        /// </summary>
        /// <returns>True if a sleeper berth provision is allowed.</returns>
        public virtual bool AllowSleeperBerthProvision { get; set; }

        /// <summary>
        /// Gets a value indicating whether to exclude off-duty and sleeper berth time from the shift calculation.
        /// </summary>
        /// <returns>True if off-duty or sleeper berth time logged should be excluded from the shift calculation.</returns>
        public virtual bool ExcludeOffDutyAndSleeperBerthFromShift { get; set; }

        /// <summary>
        /// Gets list of statuses that contribute toward rest breaks.
        /// </summary>

      public virtual IEnumerable<HosOperatorDutyStatus> RestBreakStatuses
        {
            // A new array is built on every read, so callers may enumerate or hold the result
            // without sharing state, and a change to OnDutyCountsForRest shows up on the next
            // read.
            get
            {
                // OnDutyCountsForRest moves OnDuty between this list and
                // RequiresRestBreakStatuses; the two getters must stay mirror images so no status
                // both builds toward a break and satisfies it.
                if (OnDutyCountsForRest)
                {
                    // With the flag set, OnDuty time counts toward the break, so a driver doing
                    // non-driving work still accrues rest; the order of the elements has no
                    // meaning.
                    return new[] { HosOperatorDutyStatus.OffDuty, HosOperatorDutyStatus.OnDuty, HosOperatorDutyStatus.SleeperBerth};
                }
                else
                {
                    // Without the flag, only OffDuty and SleeperBerth count as rest, matching
                    // ShiftResetStatuses and CycleResetStatuses.
                    return new[] { HosOperatorDutyStatus.OffDuty, HosOperatorDutyStatus.SleeperBerth };
                }
            }
        }

        /// <summary>
        /// Gets list of statuses that contribute toward shift reset required breaks.
        /// </summary>
        public virtual IEnumerable<HosOperatorDutyStatus> ShiftResetStatuses => new[] { HosOperatorDutyStatus.OffDuty, HosOperatorDutyStatus.SleeperBerth };

        /// <summary>
        /// Gets list of statuses that contribute toward cycle reset required breaks.
        /// </summary>
        public virtual IEnumerable<HosOperatorDutyStatus> CycleResetStatuses => new[] { HosOperatorDutyStatus.OffDuty, HosOperatorDutyStatus.SleeperBerth };

        /// <summary>
        /// Gets list of statuses that are considered to be on-duty for the operator.
        /// </summary>
        public virtual IEnumerable<HosOperatorDutyStatus> OnDutyStatuses => new[] { HosOperatorDutyStatus.Driving, HosOperatorDutyStatus.OnDuty };

        /// <summary>
        /// Gets the list of statuses that contribute to calculating the total drive time of the present duty cycle used when determining if a rest break is required.
        /// </summary>
        public virtual IEnumerable<HosOperatorDutyStatus> RequiresRestBreakStatuses
        {
            // Overriding this or RestBreakStatuses alone can leave a status in both lists or in
            // neither; override them together.
            get
            {
                // When OnDuty counts as rest it cannot also count toward the time that makes a
                // break required, so only Driving is tallied.
                if (OnDutyCountsForRest)
                {
                    return new[] { HosOperatorDutyStatus.Driving };
                }

                // Otherwise all on-duty work, driving or not, counts toward the rest-break
                // threshold, the same set as OnDutyStatuses.
                return new[] { HosOperatorDutyStatus.Driving, HosOperatorDutyStatus.OnDuty };
            }
        }

    }
}
