/*
 * Shared base for violations and warnings. It stores the violation type and the calculation rules
 * and turns them into a readable sentence through Description. DomainViolation fills Timestamp,
 * Duration and ExceededLimit, while DomainWarning fills WarningTimeRemaining and IsWarning. On
 * each read, Description combines Duration with the rule limits for the chosen type, formatted by
 * TimeSpanToString.
 */
using System;
using System.Collections.Generic;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Shared.HoursOfService.Business.Models
{
    internal abstract class DomainViolationWarningBase : IViolationWarningBase
    {
        /// <summary>
        /// Set once in the constructor. AllowedRestStatuses tolerates null here, but every
        /// Description branch reads the rules directly, so Description needs non-null rules.
        /// </summary>
        internal readonly IHosCalculationRules HosCalculationRules;

        public HosViolationType ViolationType { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public bool IsWarning { get; set; }
        public TimeSpan? WarningTimeRemaining { get; set; }
        public TimeSpan? Duration { get; set; }
        public bool ExceededLimit { get; set; }

        public string AllowedRestStatuses
        {
            get
            {
                // Null rules count as false, so they give the shorter list without on duty.
                if (HosCalculationRules?.OnDutyCountsForRest ?? false)
                    return "off duty / on duty / sleeper berth";
                else
                    return "off duty / sleeper berth";
            }
        }

        public string Description
        {
            get
            {
                // Each of the four handled types names its own rule limits; any other type throws
                // NotImplementedException.
                switch (ViolationType)
                {
                    case HosViolationType.Rest:
                        // MaxDutyHoursBeforeRest and MandatoryBreakMinutes are nullable; a null
                        // reads as zero.
                        return $"Driver drove {TimeSpanToString(Duration)} beyond " +
                               $"{TimeSpanToString(TimeSpan.FromHours((double)HosCalculationRules.MaxDutyHoursBeforeRest.GetValueOrDefault()))} " +
                               $"driving following {TimeSpanToString(TimeSpan.FromMinutes((double)HosCalculationRules.MandatoryBreakMinutes.GetValueOrDefault()))} " +
                               $"{AllowedRestStatuses}.";
                    // Shift uses MaxDutyHoursPerShift and Driving uses MaxDrivingHoursPerShift;
                    // both name MinShiftResetHours as the preceding rest.
                    case HosViolationType.Shift:
                        return $"Driver drove {TimeSpanToString(Duration)} beyond " +
                               $"{TimeSpanToString(TimeSpan.FromHours((double)HosCalculationRules.MaxDutyHoursPerShift))} " +
                               $"after coming on-duty following {TimeSpanToString(TimeSpan.FromHours((double)HosCalculationRules.MinShiftResetHours))} " +
                               $"off duty.";
                    case HosViolationType.Driving:
                        return $"Driver drove {TimeSpanToString(Duration)} beyond " +
                               $"{TimeSpanToString(TimeSpan.FromHours((double)HosCalculationRules.MaxDrivingHoursPerShift))} " +
                               $"following {TimeSpanToString(TimeSpan.FromHours((double)HosCalculationRules.MinShiftResetHours))} " +
                               $"off duty.";
                    case HosViolationType.Cycle:
                        // Handled separately because the reset clause is added only when
                        // MinCycleResetHours has a value.
                        return CycleViolationDescription;
                    default:
                        throw new System.NotImplementedException();
                }
            }
        }

        public DomainViolationWarningBase(HosViolationType violationType, IHosCalculationRules hosCalculationRules)
        {
            ViolationType = violationType;
            HosCalculationRules = hosCalculationRules;
        }

        private string CycleViolationDescription
        {
            get
            {
                var builder = new System.Text.StringBuilder($"Driver drove {TimeSpanToString(Duration)} beyond " +
                                                            $"{TimeSpanToString(TimeSpan.FromHours((double)HosCalculationRules.MaxOnDutyHoursPerCycle))}");

                // Without a reset value the sentence ends right after the limit, for example
                // "Driver drove 2 hours beyond 70 hours."
                if (HosCalculationRules.MinCycleResetHours.HasValue)
                {
                    builder.Append($" after coming on-duty following " +
                                   $"{TimeSpanToString(TimeSpan.FromHours((double)HosCalculationRules.MinCycleResetHours.Value))} " +
                                   $"off duty");
                }

                builder.Append(".");

                return builder.ToString();
            }
        }

        /// <summary>
        /// Formats a span as hours, minutes and seconds, dropping zero parts and fractional
        /// seconds. A null or zero span gives an empty string, and so does a negative one, because
        /// negative parts fail every greater-than-zero test.
        /// </summary>
        private static string TimeSpanToString(TimeSpan? time)
        {
            var timeComponents = new List<string>();
            // Flooring TotalHours folds days into hours, so 1.5 days prints as "36 hours".
            var hours = Math.Floor(time?.TotalHours ?? 0);
            if (hours == 1d)
                timeComponents.Add($"1 hour");
            else if (hours > 0d)
                timeComponents.Add($"{hours} hours");

            // Minutes and Seconds are the 0 to 59 components left over after whole hours, not
            // totals.
            var minutes = time?.Minutes ?? 0;
            if (minutes == 1)
                timeComponents.Add($"1 minute");
            else if (minutes > 0)
                timeComponents.Add($"{minutes} minutes");

            var seconds = time?.Seconds ?? 0;
            if (seconds == 1)
                timeComponents.Add($"1 second");
            else if (seconds > 0)
                timeComponents.Add($"{seconds} seconds");

            // Three parts get a serial comma, for example 25h 3m 1s gives "25 hours, 3 minutes,
            // and 1 second"; two parts give "1 hour and 30 minutes".
            return timeComponents.Count == 3
                ? $"{timeComponents[0]}, {timeComponents[1]}, and {timeComponents[2]}"
                : string.Join(" and ", timeComponents);
        }
    }
}
