using System;
using System.Collections.Generic;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Shared.HoursOfService.Common.Services
{
    /// <summary>
    /// Represents a service which receives and parses events and state changes as applicable to Hours-of-Service status
    /// and recording.
    /// </summary>
    public interface IHosCalculationService
    {
        #region Public Methods

        /// <summary>
        /// Gets the current duration based on the supplied enumeration of duty statuses and operator driver log events.
        /// </summary>
        /// <param name="dutyStatuses">The enumeration of duty statuses to evaluate.</param>
        /// <param name="events">The events that contribute to the duty calculation.</param>
        /// <returns>The time accumulated based on the configured allowance for the duty.</returns>
        TimeSpan GetCurrentDuration(IEnumerable<HosOperatorDutyStatus> dutyStatuses, List<IOperatorDutyStatusEvent> events);

        /// <summary>
        /// Calculates the current operator HOS status based on the provided rules and cycle.
        /// </summary>
        /// <param name="cycle">The cycle to evaluate.</param>
        /// <param name="hosRules">The HOS rules to apply to the evaluation.</param>
        /// <returns>The operator's current status.</returns>
        IOperatorCurrentStatus CalculateOperatorStatus(IDriverLogCycle cycle, IHosCalculationRules hosRules);

        /// <summary>
        /// Gets the warnings or current violations based on applying the rules set supplied in <paramref name="rules"/> against <paramref name="cycle"/>.
        /// </summary>
        /// <param name="cycle">The driving cycle to evaluate.</param>
        /// <param name="rules">Configured Rules to apply to the cycle.</param>
        /// <param name="violationsAsOf">The instant to evaluate; if omitted, uses the current date/time in UTC.</param>
        /// <param name="warningPercentage">The percentage defined for the warning threshold; defaults to 90%.</param>
        /// <param name="requireNextEntryForViolation">Indicates whether to require the calculation to have a valid end-for end-of-day to be flagged as a violation.
        ///     This allows for some uncertainty in inserts and operator status changes, which could otherwise generate false-positive results for violations in the
        ///     same shift where separate inserts are pieced together.
        /// </param>
        /// <returns>All warnings and violations having been found.</returns>
        IEnumerable<IViolationWarningBase> GetViolations(
            IDriverLogCycle cycle,
            IHosCalculationRules rules,
            DateTimeOffset? violationsAsOf = null,
            double? warningPercentage = null,
            bool requireNextEntryForViolation = false);

        /// <summary>
        /// Parse the operator driver log by applying the provided logs according the provided rules.
        /// </summary>
        /// <param name="logEntries">The operator's full collection of log entries.</param>
        /// <param name="hosRules">The rules to apply when parsing the log entries.</param>
        /// <param name="definedDutyExemptions">The duty exemptions that may appear in the driver logs.</param>
        /// <param name="claimedDutyExceptions">The duty exceptions that may appear in the driver logs.</param>
        /// <param name="pendingExemption">The current pending exemption (if applicable).</param>
        /// <returns>An enumeration of driver log cycles built from the log entries.</returns>
        IEnumerable<IDriverLogCycle> ParseDriverLogIntoCycles(
                IEnumerable<IStatusEvent> logEntries,
                IHosCalculationRules hosRules,
                IEnumerable<IHosDutyExemption> definedDutyExemptions,
                IEnumerable<IClaimedShiftDutyException> claimedDutyExceptions,
                HosLoggingExemption?  pendingExemption = null);

        /// <summary>
        /// Parse the operator driver log by applying the provided logs according the provided rules.
        /// </summary>
        /// <param name="logEntries">The operator's full collection of log entries.</param>
        /// <param name="hosRules">The rules to apply when parsing the log entries.</param>
        /// <param name="definedDutyExemptions">The duty exemptions that may appear in the driver logs.</param>
        /// <param name="claimedDutyExceptions">The duty exceptions that may appear in the driver logs.</param>
        /// <param name="pendingExemption">The current pending exemption (if applicable).</param>
        /// <returns>An enumeration of driver log cycles built from the log entries.</returns>
        IDriverLogCycle ParseDriverLogIntoLatestCycle(
            IEnumerable<IStatusEvent> logEntries,
            IHosCalculationRules hosRules,
            IEnumerable<IHosDutyExemption> definedDutyExemptions,
            IEnumerable<IClaimedShiftDutyException> claimedDutyExceptions,
            HosLoggingExemption?  pendingExemption = null);


        #endregion
    }
}
