/*
 * Turns hours-of-service calculation results into user-facing violation messages. GetViolations
 * takes the current rule set and asks the calculation service for violations and warnings for a
 * cycle, as of a given time or CurrentTime. It then raises a static event with the raw results and
 * maps each result to a localized message from one of three tables. CalculateViolationsMessages
 * does the same for the current cycle loaded from the driver log service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    public class ViolationsService : IViolationsService
    {
        /// <summary>
        /// Optional clock override set through CurrentTime; while it is null, the current UTC time
        /// is used.
        /// </summary>
        private DateTimeOffset? _currentTimestamp;

        /// <summary>
        /// Passed to the calculation service on every GetViolations call. It is static and not
        /// readonly, so a change affects every instance.
        /// </summary>
        private static double WARNING_PERCENT_TRIGGER = 0.9;

        /// <summary>
        /// Each table covers only Cycle, Driving, Rest and Shift, and a result of any other type
        /// throws KeyNotFoundException when its message is built. These exceeded-violation texts
        /// are formatted with an empty argument.
        /// </summary>
        private readonly Dictionary<HosViolationType, string> _violationMessages = new Dictionary<HosViolationType, string>
        {
            {HosViolationType.Cycle, Strings.Violation_Exceeded_Cycle_Time},
            {HosViolationType.Driving, Strings.Violation_Exceeded_Driving_Time},
            {HosViolationType.Rest, Strings.Violation_Exceeded_Required_Rest_Time},
            {HosViolationType.Shift, Strings.Violation_Exceeded_Shift_Time}
        };

        private readonly Dictionary<HosViolationType, string> _warningMessages = new Dictionary<HosViolationType, string>
        {
            {HosViolationType.Cycle, Strings.Violation_Warning_Cycle_Time},
            {HosViolationType.Driving, Strings.Violation_Warning_Driving_Time},
            {HosViolationType.Rest, Strings.Violation_Warning_Required_Rest_Time},
            {HosViolationType.Shift, Strings.Violation_Warning_Shift_Time}
        };

        private readonly Dictionary<HosViolationType, string> _futureViolationMessages = new Dictionary<HosViolationType, string>
        {
            {HosViolationType.Cycle, Strings.Violation_Exceeded_Cycle_Time_While_Off_Duty},
            {HosViolationType.Driving, Strings.Violation_Exceeded_Driving_Time},
            {HosViolationType.Rest, Strings.Violation_Exceeded_Required_Rest_Time_While_Off_Duty},
            {HosViolationType.Shift, Strings.Violation_Exceeded_Shift_Time_While_Off_Duty}
        };

        private readonly IHosCalculationService _hosCalculationService;
        private readonly IHosRulesService _hosRulesService;
        private readonly IDriverLogService _driverLogService;

        public ViolationsService(IHosCalculationService hosCalculationService,
            IDriverLogService driverLogService,
            IHosRulesService hosRulesService)
        {
            _hosCalculationService = hosCalculationService;
            _hosRulesService = hosRulesService;
            _driverLogService = driverLogService;
        }

        internal DateTimeOffset CurrentTime
        {
            get => _currentTimestamp ?? DateTimeOffset.UtcNow;
            // Values at or below MinValue, including default(DateTimeOffset), are ignored, so once
            // an override is set it cannot be cleared back to the live clock.
            set
            {
                if (value > DateTimeOffset.MinValue) _currentTimestamp = value;
            }
        }

        /// <summary>
        /// Static, so handlers added through any instance share one list and receive results
        /// calculated by every instance.
        /// </summary>
        private static event Action<IDriverLogCycle, IEnumerable<IViolationWarningBase>> _violationsCalculatedEvent;

        public event Action<IDriverLogCycle, IEnumerable<IViolationWarningBase>> ViolationsCalculated
        {
            add => _violationsCalculatedEvent += value;
            remove => _violationsCalculatedEvent -= value;
        }

        public async Task<IEnumerable<ViolationMessage>> CalculateViolationsMessages()
        {
            var cycle = await _driverLogService.GetCurrentDriverLogCycleAsync();
            return GetViolations(cycle);
        }

        public IEnumerable<ViolationMessage> GetViolations(IDriverLogCycle cycle, DateTimeOffset? violationsAsOf = null)
        {
            var rules = _hosRulesService.GetCurrentRuleSet();

            var violations = _hosCalculationService.GetViolations(cycle, rules, violationsAsOf ?? CurrentTime, WARNING_PERCENT_TRIGGER, false);
            // Raised before mapping with the raw results, warnings included, even when the
            // calculation returns null.
            _violationsCalculatedEvent?.Invoke(cycle, violations);
            // Select is lazy: messages are built only when the caller enumerates, and again on
            // each enumeration, so a KeyNotFoundException surfaces there rather than here.
            var violationMessages = violations?.Select(v => GetViolationMessage(rules, v))?.Where(violation => violation != null);
            return violationMessages ?? Enumerable.Empty<ViolationMessage>();
        }

        /// <summary>
        /// Checks run in order. A non-warning is an exceeded violation, and a warning with time
        /// remaining gets the humanized time. A warning with only a timestamp is a future
        /// violation, and anything else gives null, which GetViolations filters out.
        /// </summary>
        private ViolationMessage GetViolationMessage(IHosRuleSet rules, IViolationWarningBase violationData)
        {
            if (!violationData.IsWarning) // Exceeded a violation...
                return new ViolationMessage(string.Format(_violationMessages[violationData.ViolationType], string.Empty), false, violationData, rules?.TimeZoneInfo);
            if (violationData.WarningTimeRemaining.HasValue) // A warning...
                return new ViolationMessage(string.Format(_warningMessages[violationData.ViolationType], Humanize(violationData.WarningTimeRemaining.Value)), true, violationData, rules?.TimeZoneInfo);
            if (violationData.Timestamp.HasValue) // A future violation...
                return new ViolationMessage(_futureViolationMessages[violationData.ViolationType], true, violationData, rules?.TimeZoneInfo);
            return null; // No violation, no warning...return null.
        }

        /// <summary>
        /// Rounds down to whole minutes. Anything under one minute, including negative spans, gives
        /// the under-a-minute text, and 90 seconds gives one minute. 45 minutes gives 45 minutes,
        /// 1h25m gives one hour and 25 minutes, 3h00m40s gives 3 hours, and 26h05m gives 26 hours
        /// and 5 minutes.
        /// </summary>
        internal string Humanize(TimeSpan duration)
        {
            if (duration.TotalMinutes >= 1)
                if (duration.TotalMinutes < 2)
                    return Strings.Violation_Humanize_Minute;
                else if (duration.TotalHours < 1)
                    return string.Format(Strings.Violation_Humanize_Minutes, (int)duration.TotalMinutes);
                else
                    if (duration.TotalHours < 2)
                {
                    // Minutes is the minute component (0–59), not the total, so it picks the
                    // remainder after the whole hours.
                    if (duration.Minutes < 1)
                        return Strings.Violation_Humanize_Hour;
                    else if (duration.Minutes < 2)
                        return Strings.Violation_Humanize_Hour_and_Minute;
                    else
                        return string.Format(Strings.Violation_Humanize_Hour_and_Minutes, duration.Minutes);
                }
                else
                {
                    if (duration.Minutes < 1)
                        return string.Format(Strings.Violation_Humanize_Hours, (int)duration.TotalHours);
                    else if (duration.Minutes < 2)
                        return string.Format(Strings.Violation_Humanize_Hours_and_Minute, (int)duration.TotalHours);
                    else
                        return string.Format(Strings.Violation_Humanize_Hours_and_Minutes, (int)duration.TotalHours, duration.Minutes);
                }
            else
                return Strings.Violation_Humanize_Under_1_Minute;
        }
    }
}
