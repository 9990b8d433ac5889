/*
 * Turns a driver's timestamped duty status events into nested cycles, shifts and linked sections,
 * then reads timers, violations and warnings off that structure under a supplied rule set.
 * ParseDriverLogIntoCycles runs the pipeline. It drops events before the rules' week window and
 * lets ParseEntries cut the sorted events into active and reset sections, with GetResetSection and
 * GetResetBlock deciding where a qualifying break starts and ends. It then attaches duty
 * exemptions, regroups split sleeper berth breaks, and attaches claimed exceptions, logging
 * exemptions and finally intermediate log events. CalculateOperatorStatus and GetViolations take
 * one parsed cycle and measure entry durations against the rule limits, widening the driving and
 * shift limits by claimed exception offsets. Every "now" comes from CurrentTime, and the
 * regrouping steps change section types, NextSection links and shift lists of the Domain objects
 * in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALSAFEN.Shared.HoursOfService.Business.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;

namespace DALSAFEN.Shared.HoursOfService.Business.Services
{
    /// <summary>
    /// The only instance state is the pinned clock and the sleeper threshold below. A parse and the
    /// status or violation calls on its result should share the same CurrentTime, since open
    /// sections and trailing durations are measured against it in both.
    /// </summary>
    public class HosCalculationService : IHosCalculationService
    {
        /// <summary>
        /// In GetFirstViolationOrWarning a sleeper berth entry lasting at least this many hours
        /// adds nothing to any total. Sleeper from 22:00 to 06:00 (8h) is skipped, while 22:00 to
        /// 05:59 still counts toward a shift total.
        /// </summary>
        private int ExcludedSleeperBerthMinHours = 8;

        /// <summary>
        /// Null means the live UTC clock is used; once CurrentTime is assigned, this holds the
        /// pinned value.
        /// </summary>
        private DateTimeOffset? _currentTimestamp = null;
        /// <summary>
        /// Reference time for open entries, trailing durations and the week window. When unpinned,
        /// every read falls back to DateTimeOffset.UtcNow, so the instance sees time advance
        /// between calls.
        /// </summary>
        internal DateTimeOffset CurrentTime
        {
            get
            {
                return _currentTimestamp ?? DateTimeOffset.UtcNow;
            }
            set
            {
                // Assigning DateTimeOffset.MinValue, the default value, is ignored and keeps
                // whatever clock was in effect. No assignment returns a pinned instance to the
                // live clock.
                if (value > DateTimeOffset.MinValue)
                {
                    _currentTimestamp = value;
                }
            }
        }

        /// <summary>
        /// Gets the amount of time that an operator has been on the exact duty status(es) that has/have been provided. Will return TimeSpan(0) if operator's up-to-date log doesn't match desired statuses
        /// </summary>
        /// <param name="dutyStatuses"></param>
        /// <param name="events"></param>
        /// <returns></returns>
        public TimeSpan GetCurrentDuration(IEnumerable<HosOperatorDutyStatus> dutyStatuses, List<IOperatorDutyStatusEvent> events)
        {
            var result = TimeSpan.Zero;
            // A null or empty event list gives zero.
            if (events != null && events.Any())
            {
                // Walks backward from the newest event for as long as its status is in the set,
                // overwriting the result each step, so the result is the time since the first
                // event of the trailing run. With OffDuty 08:00, SleeperBerth 10:00, OffDuty
                // 12:00, now 14:00 and both statuses wanted, the steps give 2h, 4h, then 6h. If
                // the newest status is not wanted, or dutyStatuses is null, the loop never runs.
                // Events must already be in ascending time order.
                for (int i = events.Count - 1; i >= 0 && dutyStatuses != null && dutyStatuses.Contains(events[i].Status); i--)
                {
                    result = CurrentTime - events[i].EventOccurredOn;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the current status of operator based on provided cycle and set of rules
        /// </summary>
        /// <param name="cycle"></param>
        /// <param name="rules"></param>
        /// <returns></returns>
        public IOperatorCurrentStatus CalculateOperatorStatus(IDriverLogCycle cycle, IHosCalculationRules rules)
        {
            // The last shift is the current one. A null cycle leaves every shift-based value at
            // zero below, but rules is read directly and must be non-null.
            var currentShift = cycle?.Shifts?.LastOrDefault();
            var isUsingLogExemption = currentShift != null && currentShift.LoggingExemption != HosLoggingExemption.None;
            // The first Countdown argument is the limit in hours, as the minutes-to-hours
            // conversion for RestingTimer below shows. When off-duty and sleeper time are
            // excluded, the shift timer starts at zero and is filled in next.
            var status = new DomainOperatorCurrentStatus
            {
                SourceCycle = cycle,
                CycleTimer = new Countdown(rules.MaxOnDutyHoursPerCycle, 0, 0) { UsedTime = cycle?.GetCycleTime() ?? TimeSpan.Zero },
                ShiftTimer = new Countdown(rules.MaxDutyHoursPerShift, 0, 0)
                {
                    UsedTime = !rules.ExcludeOffDutyAndSleeperBerthFromShift ? currentShift?.GetShiftTime() ?? TimeSpan.Zero : TimeSpan.Zero
                },
                DrivingTimer = new Countdown(rules.MaxDrivingHoursPerShift, 0, 0) { UsedTime = currentShift?.GetTotalDrivingTime() ?? TimeSpan.Zero },
            };

            // In the sum below, + binds tighter than ??, so with no current shift the sum is null
            // and becomes zero. With 5h driving and 2h of other on-duty time the shift timer uses
            // 7h, whatever breaks lie between.
            if (rules.ExcludeOffDutyAndSleeperBerthFromShift)
            {
                // The shift timer in this case is the driving time + all other on duty time
                status.ShiftTimer.UsedTime = status.DrivingTimer.UsedTime + currentShift?.GetTotalOnDutyTime() ?? TimeSpan.Zero;
            }

            // Get any exceptions from the shift it's tied to
            status.ActiveExceptions = currentShift?.ClaimedExceptions?
                .Select(claim => claim.Exception)
                .Where(ex => ex != null);

            // Find current shift's ruleset options
            bool ignoreBreakRequirement = (status.ActiveExceptions?.Any(ex => ex.BypassShiftRestBreak) ?? false) || isUsingLogExemption;

            // Only the newest section decides whether rest-required time is measured; if the
            // driver is currently in a rest or reset section, its used time is not set.
            var lastSection = currentShift?.Sections?.LastOrDefault();

            // The rest-break rule applies only when the rules define both a duty limit before rest
            // and a break length, and the current shift has at least one entry in a status listed
            // in RequiresRestBreakStatuses.
            var hasRestBreakStatusEntries = currentShift?.AllEntries?.Any(log => rules.RequiresRestBreakStatuses.Contains(log.Status)) ?? false;
            var requiresRestBreak = rules.MaxDutyHoursBeforeRest.HasValue && rules.MandatoryBreakMinutes.HasValue;
            var restBreakApplies = requiresRestBreak && hasRestBreakStatusEntries;
            // Under a logging exemption no RestRequiredTimer is created at all.
            if (!isUsingLogExemption)
            {
                // Without MaxDutyHoursBeforeRest the limit of this timer is 0.
                status.RestRequiredTimer = new Countdown(rules.MaxDutyHoursBeforeRest.GetValueOrDefault(), 0, 0);
                if (requiresRestBreak)
                {
                    if (restBreakApplies)
                    {
                        if (lastSection is { SectionType: HosDriverLogSectionType.ActiveDutyPeriod })
                        {
                            var dutyDuration = TimeSpan.Zero;

                            // Adds up the driving entries of the open duty section, plus its
                            // on-duty entries when on-duty does not count as rest. Each entry ends
                            // where the next one starts, and the last one ends at CurrentTime.
                            // With Driving 08:00, OnDuty 10:00, Driving 11:00 and now 12:30, the
                            // total is 4.5h when on-duty is counted and 3.5h when it counts as
                            // rest.
                            for (int i = 0; i < lastSection.Count; i++)
                            {
                                var isDutyEntry = lastSection[i].Status == HosOperatorDutyStatus.Driving;

                                if (!rules.OnDutyCountsForRest && !isDutyEntry && lastSection[i].Status == HosOperatorDutyStatus.OnDuty)
                                {
                                    isDutyEntry = true;
                                }

                                if (isDutyEntry)
                                {
                                    var endTime = CurrentTime;
                                    if (i < lastSection.Count - 1)
                                    {
                                        endTime = lastSection[i + 1].EventOccurredOn;
                                    }

                                    dutyDuration += endTime - lastSection[i].EventOccurredOn;
                                }
                            }

                            status.RestRequiredTimer.UsedTime = dutyDuration;
                        }

                        // A claimed exception that bypasses the rest break zeroes the used time
                        // once the shift has any active duty section. Logging exemptions never
                        // reach here, since the enclosing block is skipped for them.
                        var hasDutySection = currentShift?.Sections?.Any(section => section.SectionType == HosDriverLogSectionType.ActiveDutyPeriod) ?? false;
                        if (hasDutySection && ignoreBreakRequirement)
                        {
                            status.RestRequiredTimer.UsedTime = TimeSpan.Zero;
                        }
                    }
                }
            }

            // These trailing durations read the entries of the whole cycle, not just the current
            // shift, so a run of break statuses is measured from its first event even when it
            // spans a shift boundary.
            var logEntries = cycle?.AllEntries?.ToList();
            var restBreakDuration = GetCurrentDuration(rules.RestBreakStatuses, logEntries);
            var shiftResetDuration = GetCurrentDuration(rules.ShiftResetStatuses, logEntries);
            var cycleResetDuration = GetCurrentDuration(rules.CycleResetStatuses, logEntries);
            // A resting timer appears only while the newest statuses are rest-break statuses and
            // the break rule applies and is not bypassed. Its limit is the break length in hours,
            // so 30 mandatory minutes give 0.5.
            if (!ignoreBreakRequirement && restBreakApplies && restBreakDuration > TimeSpan.Zero)
            {
                status.RestingTimer = new Countdown(rules.MandatoryBreakMinutes.Value / 60d, 0, 0)
                {
                    UsedTime = restBreakDuration,
                };
            }

            // The shift-reset timer is shown only once RestingTimer reports IsOver, or when no
            // break is required or it is bypassed, and only while the newest statuses form a
            // shift-reset run. For example, 20 minutes off duty against a 30-minute required break
            // that is not yet over shows the resting timer but no shift-reset timer.
            if ((status.RestingTimer?.IsOver ?? false) || ignoreBreakRequirement || !restBreakApplies)
            {
                if (shiftResetDuration > TimeSpan.Zero)
                {
                    status.ShiftResetTimer = new Countdown(rules.MinShiftResetHours, 0, 0)
                    {
                        UsedTime = shiftResetDuration
                    };
                }
            }

            // The cycle-reset timer exists whenever the rules define a cycle reset length, with
            // zero used time when the driver is not in a cycle-reset status.
            if (rules.MinCycleResetHours.HasValue)
            {
                status.CycleResetTimer = new Countdown(rules.MinCycleResetHours.GetValueOrDefault(), 0, 0)
                {
                    UsedTime = cycleResetDuration
                };
            }

            // Apply exception amounts to status
            status.DrivingTimer.MaxTime += GetExceptionOffset(currentShift, HosViolationType.Driving);
            // Claimed exceptions extend the shift and driving limits by their largest matching
            // offset; the cycle limit and the rest-required limit get no offset.
            status.ShiftTimer.MaxTime += GetExceptionOffset(currentShift, HosViolationType.Shift);

            // The active duty exemption is the first one on the last shift that has no end
            // timestamp yet, or null if all have ended.
            status.ActiveDutyExemption = cycle?.Shifts?.LastOrDefault()?.DutyExemptions?.FirstOrDefault(ex => !ex.EndTimestampUtc.HasValue);

            return status;
        }

        /// <summary>
        /// Gets violations or warnings based off a cycle and rules
        /// </summary>
        /// <param name="cycle"></param>
        /// <param name="rules"></param>
        /// <param name="violationsAsOf">If provided, rather than using actual present time as a reference for violation/warning calculations, the provided timestamp will be used</param>
        /// <param name="warningPercentage">Fraction of a limit (e.g. 0.75) above which a warning is generated. Any null value will result in no warnings generated</param>
        /// <param name="requireNextEntryForViolation">If true, a status entry must be found following the violation; if no event is found after, it is reported as a warning</param>
        /// <returns>List of Domain Violation records based upon provided cycle and rules</returns>
        public IEnumerable<IViolationWarningBase> GetViolations(IDriverLogCycle cycle, IHosCalculationRules rules, DateTimeOffset? violationsAsOf = null, double? warningPercentage = null, bool requireNextEntryForViolation = false)
        {
            // A missing cycle, or one where no shift has any section, produces no results rather
            // than an error.
            if (cycle == null || !(cycle.Shifts?.Any(shift => shift.Sections?.Any() ?? false) ?? false))
            {
                return Enumerable.Empty<IViolationWarningBase>();
            }

            // All limit checks below measure up to this time; entries that begin after it are
            // ignored.
            violationsAsOf ??= CurrentTime;

            var results = new List<IViolationWarningBase>();

            // Handle cycle (max hours in a cycle)
            IViolationWarningBase result = null;
            // The cycle total counts entries from every shift except those in cycle-reset,
            // shift-reset and split sleeper berth provision sections, against
            // MaxOnDutyHoursPerCycle with no exception offset. All cycle entries are passed for
            // end times, and all shifts so that logging-exempt shifts are handled inside the
            // check. A cycle result is kept whether it is a violation or a warning.
            result = GetFirstViolationOrWarning(cycle.Shifts.SelectMany(shift => shift.Sections).Where(section => section.SectionType != HosDriverLogSectionType.CycleReset && section.SectionType != HosDriverLogSectionType.ShiftReset && !(section.SectionType == HosDriverLogSectionType.SplitSleeperBerthProvision)).SelectMany(section => section), cycle.AllEntries, TimeSpan.FromHours(rules.MaxOnDutyHoursPerCycle), HosViolationType.Cycle, violationsAsOf.Value, rules, warningPercentage, cycle.Shifts);
            if (result != null)
            {
                ValidateAndAddToViolationWarnings(results, result, cycle, requireNextEntryForViolation);
            }

            foreach (var shift in cycle.Shifts)
            {
                var shiftEntries = shift.AllEntries;
                // Warnings, including over-limit results returned as warnings, are kept only for
                // the newest shift, so an older shift that came close to a limit is not reported.
                var isLastShift = shift == cycle.Shifts.LastOrDefault();
                // The per-shift limits are widened by the largest claimed exception offset of that
                // shift only.
                var exceptionShiftTimeOffset = GetExceptionOffset(shift, HosViolationType.Shift);
                var exceptionDriveTimeOffset = GetExceptionOffset(shift, HosViolationType.Driving);

                var shiftIgnoresRestBreak = shift.ClaimedExceptions?.Any(ex => ex.Exception?.BypassShiftRestBreak ?? false) ?? false;
                var requiresRestBreak = rules.MandatoryBreakMinutes.HasValue && rules.MaxDutyHoursBeforeRest.HasValue;

                // Handle shift (max hours in a shift)
                result = GetFirstViolationOrWarning(shift.Sections?.Where(section => section.SectionType != HosDriverLogSectionType.CycleReset && section.SectionType != HosDriverLogSectionType.ShiftReset && !(section.SectionType == HosDriverLogSectionType.SplitSleeperBerthProvision)).SelectMany(section => section), shiftEntries, TimeSpan.FromHours(rules.MaxDutyHoursPerShift) + exceptionShiftTimeOffset, HosViolationType.Shift, violationsAsOf.Value, rules, warningPercentage, new[] { shift });
                if (result != null && (!result.IsWarning || isLastShift))
                {
                    ValidateAndAddToViolationWarnings(results, result, cycle, requireNextEntryForViolation);
                }

                // Shifts with a logging exemption are checked for the shift limit only; driving
                // and rest-break checks are skipped for them.
                if (shift.LoggingExemption == HosLoggingExemption.None)
                {
                    // Handle shift drive time (max hours in a shift)
                    result = GetFirstViolationOrWarning(shiftEntries?.Where(entry => entry.Status == HosOperatorDutyStatus.Driving), shiftEntries, TimeSpan.FromHours(rules.MaxDrivingHoursPerShift) + exceptionDriveTimeOffset, HosViolationType.Driving, violationsAsOf.Value, rules, warningPercentage, new[] { shift });
                    if (result != null && (!result.IsWarning || isLastShift))
                    {
                        ValidateAndAddToViolationWarnings(results, result, cycle, requireNextEntryForViolation);
                    }

                    // Handle shift rest break (must rest after x time on duty)
                    if (!shiftIgnoresRestBreak && requiresRestBreak)
                    {
                        // Each active duty section is checked on its own, so any break long enough
                        // to end a section starts the rest count again. Only driving entries count
                        // toward MaxDutyHoursBeforeRest here, with no exception offset.
                        foreach (var restOnlySection in shift.Sections.Where(section => section.SectionType == HosDriverLogSectionType.ActiveDutyPeriod))
                        {
                            // The reference time is the section end, or violationsAsOf when that
                            // is earlier. For an open section End is null, the comparison is
                            // false, and CurrentTime is used.
                            result = GetFirstViolationOrWarning(restOnlySection?.Where(entry => entry.Status == HosOperatorDutyStatus.Driving), shiftEntries, TimeSpan.FromHours(rules.MaxDutyHoursBeforeRest.GetValueOrDefault()), HosViolationType.Rest, violationsAsOf < restOnlySection.End ? violationsAsOf.Value : restOnlySection.End ?? CurrentTime, rules, warningPercentage, new[] { shift });
                            // A rest warning is kept only for the very last section of the newest
                            // shift.
                            if (result != null && (!result.IsWarning || (isLastShift && restOnlySection == shift.Sections?.LastOrDefault())))
                            {
                                // Only real violations get their duration recomputed; warnings
                                // keep the value the check produced.
                                if (result is DomainViolationWarningBase violation && !result.IsWarning)
                                {
                                    if (result.Timestamp != null)
                                    {
                                        var endTime = violationsAsOf < restOnlySection.End ? violationsAsOf.Value : restOnlySection.End ?? CurrentTime;
                                        // The violation runs from the moment the limit was passed
                                        // to the end of the section (now, if it is still open), or
                                        // to the caller's time if that comes first.
                                        violation.Duration = endTime - violation.Timestamp;
                                    }
                                }
                                ValidateAndAddToViolationWarnings(results, result, cycle, requireNextEntryForViolation);
                            }
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Runs the full parse and returns only the newest cycle; an empty or null log yields an
        /// empty sequence, so the result is then null.
        /// </summary>
        public IDriverLogCycle ParseDriverLogIntoLatestCycle(IEnumerable<IStatusEvent> logEntries, IHosCalculationRules hosRules, IEnumerable<IHosDutyExemption> definedDutyExemptions, IEnumerable<IClaimedShiftDutyException> claimedDutyExceptions, HosLoggingExemption? pendingExemption = null)
        {
            var allCycles = ParseDriverLogIntoCycles(logEntries, hosRules, definedDutyExemptions, claimedDutyExceptions, pendingExemption);
            if (allCycles == null)
            {
                return null;
            }

            return allCycles.LastOrDefault();
        }

        public IEnumerable<IDriverLogCycle> ParseDriverLogIntoCycles(IEnumerable<IStatusEvent> logEntries, IHosCalculationRules hosRules, IEnumerable<IHosDutyExemption> definedDutyExemptions, IEnumerable<IClaimedShiftDutyException> claimedDutyExceptions, HosLoggingExemption? pendingExemption = null)
        {
            if (logEntries == null || !logEntries.Any())
            {
                return Enumerable.Empty<IDriverLogCycle>();
            }

            // hosRules is read here before any null check, so it must be supplied. A
            // WeekDurationDays of zero or less disables the cut-off.
            if (hosRules.WeekDurationDays > 0)
            {
                var timezoneInfo = hosRules?.TimeZoneInfo ?? TimeZoneInfo.Local;
                var localTime = TimeZoneInfo.ConvertTime(CurrentTime, timezoneInfo);
                // The week duration days means the current time, minus the duration days, is the cut-off point. Everything before that isn't to be considered for HOS calculations.
                var endOfLastDay = localTime.Date.AddDays(1);
                // Example: with WeekDurationDays 7 and local time Wednesday 15:00, the window end
                // is Thursday 00:00 and the cut-off is the previous Thursday 00:00 in the rules'
                // time zone.
                var minDate = endOfLastDay.AddDays(-hosRules.WeekDurationDays);
                // The UTC offset is taken for the cut-off date itself, so a daylight saving change
                // within the window does not move it.
                var minDateOffset = new DateTimeOffset(minDate, timezoneInfo.GetUtcOffset(minDate));
                // Also remove anything that's older than the min date offset
                if (logEntries?.Any(entry => entry.EventOccurredOn < minDateOffset) ?? false)
                {
                    // Filtering runs only when some entry is older than the cut-off, and then
                    // keeps entries strictly after it. The result is a deferred query that later
                    // steps enumerate again.
                    logEntries = logEntries.Where(entry => entry.EventOccurredOn > minDateOffset);
                }
            }
            // ParseEntries returns at least one cycle ending in a shift, so the steps below run
            // even for logs with no duty status entries.
            var calculatedCycles = ParseEntries(logEntries, hosRules);

            // Duty exemptions are built from the whole filtered log. Each shift receives those
            // that start inside it, those that started earlier and are still open at its start,
            // and open ones when the shift has no start time, so one exemption can appear on
            // several shifts.
            if (logEntries != null && logEntries.Any(entry => entry.EventType == HosEventType.DutyExemptionChange))
            {
                var exemptions = GetDutyExemptions(logEntries, definedDutyExemptions);
                foreach (var shift in calculatedCycles.SelectMany(cycle => cycle.Shifts))
                {
                    if (shift is DomainDriverLogShift exemptionShift)
                    {
                        exemptionShift.DutyExemptions = exemptions.Where(ex => ContainsExemption(shift, ex) || ExemptionStartsBeforeMoveInto5GOrEld(shift, ex) || ExemptionStartsBeforeMoveInto5GOrEldWithShiftEndingLogEntry(shift, ex));
                    }
                }
            }

            // ApplySplitSleeperBerth changes the cycles in place and returns the same sequence;
            // ToList gives the list type that later steps need.
            calculatedCycles = ApplySplitSleeperBerth(calculatedCycles, hosRules)?.ToList();

            if (claimedDutyExceptions != null && claimedDutyExceptions.Any())
            {
                foreach (var shift in calculatedCycles.SelectMany(cycle => cycle.Shifts))
                {
                    if (shift is DomainDriverLogShift claimedExMsShift)
                    {
                        // Shifts without sections get no claimed exceptions.
                        if ((claimedExMsShift.Sections?.Any() ?? false))
                        {
                            if (!claimedExMsShift.End.HasValue)
                            {
                                // Ok, just ignore the end timestamp here
                                claimedExMsShift.ClaimedExceptions = claimedDutyExceptions.Where(ex => ex.Timestamp >= shift.Start);
                            }
                            else
                            {
                                // The range is half-open, so an exception stamped exactly at a
                                // shift's end goes to no earlier shift but can match the next one.
                                claimedExMsShift.ClaimedExceptions = claimedDutyExceptions.Where(ex => ex.Timestamp >= shift.Start && ex.Timestamp < shift.End);
                            }
                        }
                    }
                }
            }

            // logEntries is non-null past the early return, so this list exists and a pending
            // exemption can be appended.
            var exemptionEntriesQuery = logEntries?.Where(entry => entry.EventType == HosEventType.LoggingExemptionChange);
            var exemptionEntries = exemptionEntriesQuery?.ToList();

            if (pendingExemption != null)
            {
                // A pending exemption is stamped with CurrentTime and then matched to shifts like
                // the logged ones.
                exemptionEntries.Add(new DomainStatusEvent
                {
                    EventType = HosEventType.LoggingExemptionChange,
                    EventCode = (int)pendingExemption.Value,
                    EventOccurredOn = CurrentTime,
                });
            }

            // Sorted so that LastOrDefault below picks the latest change within each shift.
            exemptionEntries.Sort((a, b) => a.EventOccurredOn.CompareTo(b.EventOccurredOn));

            // Apply any log exemption events
            if (exemptionEntries != null && exemptionEntries.Any())
            {
                foreach (var shift in calculatedCycles.SelectMany(cycle => cycle.Shifts))
                {
                    if (shift is DomainDriverLogShift exemptionLogShift && (exemptionLogShift.Sections?.Any() ?? false))
                    {
                        // Each shift takes the latest exemption change inside its own span, from
                        // its start up to but not including its end (CurrentTime for an open
                        // shift). A change in an earlier shift is not carried into later shifts,
                        // and a shift with no change gets the value 0.
                        var exemptionAt = exemptionEntries.LastOrDefault(entry => entry.EventOccurredOn >= shift.Start && entry.EventOccurredOn < (shift.End ?? CurrentTime));
                        exemptionLogShift.LoggingExemption = (HosLoggingExemption)(exemptionAt?.EventCode ?? 0);

                        if (exemptionLogShift.LoggingExemption != HosLoggingExemption.None && hosRules.OnDutyCountsForRest)
                        {
                            // Shift is an exemption and the rules say on-duty counts as rest. Re-parse the shift without on-duty as a break status and relink the neighbouring shifts
                            var previousShift = calculatedCycles.SelectMany(cycle => cycle.Shifts).FirstOrDefault(s => s.Sections?.LastOrDefault()?.NextSection == shift.Sections.FirstOrDefault()) as DomainDriverLogShift;
                            // The neighbouring shifts are found through NextSection links to this
                            // shift's current first and last sections, before those sections are
                            // replaced.
                            var subsequentShift = calculatedCycles.SelectMany(cycle => cycle.Shifts).FirstOrDefault(s => shift.Sections?.LastOrDefault()?.NextSection == s?.Sections?.FirstOrDefault()) as DomainDriverLogShift;
                            // Re-parses only this shift's entries with on-duty removed from the
                            // break statuses and a break length of 0, so every run of the
                            // remaining break statuses becomes its own rest or reset section. Only
                            // the last resulting shift that has sections supplies the new section
                            // list.
                            var subShiftSections = ParseEntries(exemptionLogShift.AllEntries, hosRules, true, 0)?.SelectMany(cycle => cycle.Shifts).LastOrDefault(s => s.Sections?.Any() ?? false)?.Sections?.Cast<DomainDriverLogSection>()?.ToList();

                            exemptionLogShift.SectionList = subShiftSections;

                            if (previousShift != null)
                            {
                                // Points the previous shift's last section at the new first
                                // section so the chain stays unbroken.
                                previousShift.SectionList.Last().NextSection = shift.Sections.FirstOrDefault();
                            }

                            if (subsequentShift != null && (shift.Sections?.Any() ?? false))
                            {
                                // The new last section takes over the link to the following shift.
                                exemptionLogShift.SectionList.Last().NextSection = subsequentShift.Sections.FirstOrDefault();
                            }
                        }

                        if (exemptionLogShift.LoggingExemption != HosLoggingExemption.AirMile150)
                        {
                            // Claimed exceptions with type id 4 are kept only on shifts using the
                            // AirMile150 exemption.
                            var excludedExceptions = exemptionLogShift.ClaimedExceptions?.Where(ex => ex.Exception?.ExceptionTypeId == (int)HosDutyException.Local_150_AirMile_Exemption_Reference);
                            if (excludedExceptions != null && excludedExceptions.Any())
                            {
                                exemptionLogShift.ClaimedExceptions = exemptionLogShift.ClaimedExceptions?.Except(excludedExceptions);
                            }
                        }
                    }
                }
            }

            // Intermediate log events are attached last, once shift boundaries are final.
            calculatedCycles = ApplyIntermediateEvents(calculatedCycles, logEntries);

            return calculatedCycles;
        }

        /// <summary>
        /// Converts driver log entries into a set of cycles
        /// </summary>
        /// <param name="logEntries">Operator log entries to convert into cycles</param>
        /// <param name="hosRules">Rules instance to use for conversion</param>
        /// <returns></returns>
        internal List<IDriverLogCycle> ParseEntries(IEnumerable<IStatusEvent> logEntries, IHosCalculationRules hosRules, bool excludeOnDutyFromBreakStatuses = false, int? overrideBreakMinutes = null)
        {
            // Builds cycles, shifts and sections in one pass over sorted entries. Entries go into
            // the open active section until a qualifying break run is found, which closes that
            // section; a shift or cycle reset also closes the shift, and a cycle reset closes the
            // cycle.
            var resultCycles = new List<IDriverLogCycle>();
            var currentCycle = new DomainDriverLogCycle { CurrentTime = CurrentTime };
            var currentShift = new DomainDriverLogShift { CurrentTime = CurrentTime };
            var currentSection = new DomainDriverLogSection(HosDriverLogSectionType.ActiveDutyPeriod) { CurrentTime = CurrentTime };
            // Any status that can belong to a break, shift reset or cycle reset starts a candidate
            // run in GetResetSection.
            var allResettingStatuses = hosRules.RestBreakStatuses.Concat(hosRules.ShiftResetStatuses).Concat(hosRules.CycleResetStatuses).Distinct();
            // A synthetic off-duty entry, inserted only when the log opens in a cycle-reset
            // status.
            var resetWeekEntry = new DomainOperatorDutyStatusEvent { EventType = HosEventType.OperatorDutyStatusChange, EventCode = (int)HosOperatorDutyStatus.OffDuty, Annotation = "This is a temp record only used for calculations - it should never be seen" };

            // Used when re-parsing a logging-exempt shift, so on-duty time never forms a break
            // there.
            if (excludeOnDutyFromBreakStatuses)
            {
                allResettingStatuses = allResettingStatuses.Where(status => status != HosOperatorDutyStatus.OnDuty);
            }

            // Only duty status events take part, sorted by time, which the index-based scanning
            // below relies on.
            var logEntriesList = logEntries?
                .Where(entry => entry is IOperatorDutyStatusEvent)
                .OrderBy(entry => entry.EventOccurredOn)
                .Cast<IOperatorDutyStatusEvent>()
                .ToList();

            var periodStart = logEntriesList?.FirstOrDefault()?.EventOccurredOn;
            // If the log begins in a cycle-reset status, the synthetic entry is placed
            // WeekDurationDays earlier so the leading run is timed from that earlier point. With 7
            // days and a first entry on Monday 06:00, the run is timed from the previous Monday
            // 06:00.
            if (periodStart != null && hosRules != null && hosRules.WeekDurationDays > 0 && hosRules != null && hosRules.CycleResetStatuses?.Contains(logEntriesList.FirstOrDefault().Status) == true)
            {
                var weekInterval = TimeSpan.FromDays(hosRules.WeekDurationDays);
                resetWeekEntry.EventOccurredOn = periodStart.Value.Subtract(weekInterval);
                logEntriesList.Insert(0, resetWeekEntry);
            }

            for (int logEntryIndex = 0; logEntryIndex < logEntriesList.Count; logEntryIndex++)
            {
                // Null means this entry does not start a qualifying break and stays in the active
                // section.
                var sectionReset = GetResetSection(logEntriesList, hosRules, allResettingStatuses, logEntryIndex, overrideBreakMinutes);

                if (sectionReset == null)
                {
                    currentSection.Add(logEntriesList[logEntryIndex]);
                    continue;
                }

                // Skips the entries the reset block took; the loop increment supplies the last
                // step.
                logEntryIndex += sectionReset.Count - 1;

                // The temporary week reset entry must not end up in a real section
                if (sectionReset.Contains(resetWeekEntry))
                {
                    sectionReset.Remove(resetWeekEntry);
                }

                // With no active entries since the previous reset (the log began with a break, or
                // two resets follow each other), the empty placeholder section is never stored.
                // The newest stored section is looked up in the shift, then the cycle, then the
                // previous cycle, and relinked past the placeholder to the reset.
                if (currentSection.Count == 0)
                {
                    var lastSection = currentShift?.Sections?.LastOrDefault();
                    if (lastSection == null)
                    {
                        lastSection = currentCycle?.Shifts?.LastOrDefault()?.Sections?.LastOrDefault();
                        if (lastSection == null)
                        {
                            lastSection = resultCycles?.LastOrDefault()?.Shifts?.LastOrDefault()?.Sections?.LastOrDefault();
                        }
                    }

                    // It's possible that the first shift doesn't have a section list
                    if (lastSection?.NextSection == currentSection)
                    {
                        if (lastSection is DomainDriverLogSection baseLastSection)
                        {
                            baseLastSection.NextSection = sectionReset;
                        }
                    }
                }
                else
                {
                    // The active section is closed and linked to the reset that ends it.
                    currentSection.NextSection = sectionReset;
                    currentShift.SectionList.Add(currentSection);
                }

                // The reset section belongs to the shift it closes, so a shift's sections end with
                // its shift or cycle reset.
                currentShift.SectionList.Add(sectionReset);

                currentSection = new DomainDriverLogSection(HosDriverLogSectionType.ActiveDutyPeriod) { CurrentTime = CurrentTime };

                // The newest reset in the log keeps a null NextSection, since no entries follow
                // it.
                if (logEntryIndex != logEntriesList.Count - 1)
                {
                    sectionReset.NextSection = currentSection;
                }

                if (sectionReset.SectionType == HosDriverLogSectionType.ShiftReset || sectionReset.SectionType == HosDriverLogSectionType.CycleReset)
                {
                    // A shift or cycle reset closes the current shift and opens a new one.
                    currentCycle.ShiftList.Add(currentShift);
                    currentShift = new DomainDriverLogShift { CurrentTime = CurrentTime };
                }

                if (sectionReset.SectionType == HosDriverLogSectionType.CycleReset)
                {
                    if (sectionReset.Start != null)
                    {
                        if (hosRules.MinCycleResetHours != null)
                        {
                            // CycleResetTime is the reset start plus MinCycleResetHours: a reset
                            // starting Saturday 18:00 with 34 hours gives Monday 04:00.
                            currentCycle.CycleResetTime = sectionReset.Start?.AddHours(hosRules.MinCycleResetHours.GetValueOrDefault());
                        }
                    }
                    resultCycles.Add(currentCycle);
                    currentCycle = new DomainDriverLogCycle { CurrentTime = CurrentTime };
                }
            }

            // The trailing active section is kept only if it has entries, but the current shift
            // and cycle are added in every case. A log with no duty status entries gives one cycle
            // holding one shift without sections, and a log ending in a reset ends with an empty
            // shift.
            if (currentSection.Count > 0)
            {
                currentShift.SectionList.Add(currentSection);
            }

            currentCycle.ShiftList.Add(currentShift);
            resultCycles.Add(currentCycle);

            return resultCycles;
        }

        internal IEnumerable<IShiftDutyExemption> GetDutyExemptions(IEnumerable<IStatusEvent> cycleLogEvents, IEnumerable<IHosDutyExemption> knownDutyExemptionTypes)
        {
            // Every change event with a code other than None starts one exemption, typed by
            // matching its code to a known exemption type, or null when none matches.
            var exemptionStartEvents = cycleLogEvents?.Where(logEvent => logEvent.EventType == HosEventType.DutyExemptionChange && logEvent.EventCode != (int)HosLoggingExemption.None);
            var exemptions = new List<IShiftDutyExemption>();
            if (exemptionStartEvents != null && exemptionStartEvents.Any())
            {
                // Each exemption ends at the first cancellation at or after its start, so two
                // starts before one cancellation both end there; with no later cancellation it
                // stays open.
                var exemptionCancellationEvents = cycleLogEvents?.Where(logEvent => logEvent.EventType == HosEventType.DutyExemptionChange && logEvent.EventCode == (int)HosLoggingExemption.None)?.OrderBy(logEvent => logEvent.EventOccurredOn);
                foreach (var exemptionStart in exemptionStartEvents)
                {
                    var exemption = new DomainShiftDutyExemption
                    {
                        Exemption = knownDutyExemptionTypes?.FirstOrDefault(exType => (int)exType.ExemptionType == exemptionStart.EventCode),
                        StartTimestampUtc = exemptionStart.EventOccurredOn,
                        EndTimestampUtc = exemptionCancellationEvents?.FirstOrDefault(logEvent => logEvent.EventOccurredOn >= exemptionStart.EventOccurredOn)?.EventOccurredOn,
                    };

                    exemptions.Add(exemption);
                }
            }

            return exemptions;
        }

        internal IEnumerable<IDriverLogCycle> ApplySplitSleeperBerth(IEnumerable<IDriverLogCycle> existingCycles, IHosCalculationRules hosRules)
        {
            // Split sleeper berth handling is off unless both provision lengths are positive; the
            // cycles are then returned untouched.
            if (hosRules.MinConsecutiveSleeperBerthTimeForProvision.GetValueOrDefault() <= 0 || hosRules.MinCombinedOffDutyTimeForProvision.GetValueOrDefault() <= 0)
            {
                return existingCycles;
            }

            if (existingCycles != null && existingCycles.Count() > 0)
            {
                var sleeperMin = TimeSpan.FromHours(hosRules.MinConsecutiveSleeperBerthTimeForProvision.GetValueOrDefault());
                var combinedBreakTime = TimeSpan.FromHours(hosRules.MinCombinedOffDutyTimeForProvision.GetValueOrDefault());

                IEnumerable<IDriverLogSection> sleeperBreaks = null;
                foreach (var cycle in existingCycles)
                {
                    // Shifts are read by index and the count is re-evaluated on every pass, since
                    // SplitShift changes this cycle's shift list during the loop.
                    for (var d = 0; d < (cycle?.Shifts?.Count() ?? 0); d++)
                    {
                        var shift = cycle.Shifts.ElementAt(d);

                        // Loop to find a 2-hour (or whatever ruleset) sleeper, then trim the on-duty and off-duty portions
                        var hasSleeper = false;

                        var shiftEntries = shift.AllEntries?.ToList();
                        var sleeperEntries = shiftEntries?.Where(entry => entry.Status == HosOperatorDutyStatus.SleeperBerth);
                        if (sleeperEntries != null && sleeperEntries.Any())
                        {
                            foreach (var entry in sleeperEntries)
                            {
                                // A sleeper entry qualifies when it lasts at least sleeperMin up
                                // to the next entry, or up to CurrentTime for the newest entry.
                                // With a 7-hour minimum, sleeper from 22:00 to a 05:30 entry
                                // (7.5h) qualifies. The loop stops at the first qualifying entry.
                                var index = shiftEntries.IndexOf(entry);
                                if (index < shiftEntries.Count - 1)
                                {
                                    hasSleeper = shiftEntries[index + 1].EventOccurredOn - shiftEntries[index].EventOccurredOn >= sleeperMin;
                                }
                                else
                                {
                                    hasSleeper = CurrentTime - shiftEntries[index].EventOccurredOn >= sleeperMin;
                                }

                                if (hasSleeper)
                                {
                                    break;
                                }
                            }
                        }

                        if (hasSleeper)
                        {
                            // The partner break must cover the rest of the combined requirement:
                            // 10 combined hours minus 7 sleeper hours leaves 3.
                            var minOtherBreakDuration = TimeSpan.FromHours(hosRules.MinCombinedOffDutyTimeForProvision.GetValueOrDefault() - hosRules.MinConsecutiveSleeperBerthTimeForProvision.GetValueOrDefault());
                            // A partner is a rest or provision section made only of shift-reset
                            // statuses, at least that long, and not itself one of the qualifying
                            // sleeper breaks. sleeperBreaks is assigned below before this is first
                            // called.
                            bool IsQualifyingOtherSection(IDriverLogSection section)
                            {
                                return (section.SectionType == HosDriverLogSectionType.RestPeriod || section.SectionType == HosDriverLogSectionType.SplitSleeperBerthProvision) && !sleeperBreaks.Contains(section) && section.All(entry => hosRules.ShiftResetStatuses.Contains(entry.Status)) && section.Duration >= minOtherBreakDuration;
                            }

                            if (cycle is DomainDriverLogCycle baseCycle && shift is DomainDriverLogShift baseShift)
                            {
                                // The shift object is put back at the same position after its
                                // mixed rest sections have been cut apart. Only then are the long,
                                // sleeper-only rest and provision sections collected.
                                var idx = baseCycle.ShiftList.IndexOf(shift);
                                baseCycle.ShiftList.Remove(shift);
                                baseCycle.ShiftList.Insert(idx, GerrymanderShiftRestSections(baseShift, hosRules));
                                sleeperBreaks = shift.Sections?.Where((section) => (section.SectionType == HosDriverLogSectionType.RestPeriod || section.SectionType == HosDriverLogSectionType.SplitSleeperBerthProvision) && section.Duration >= sleeperMin && section.All(entry => entry.Status == HosOperatorDutyStatus.SleeperBerth));
                            }

                            List<IDriverLogSection> allExistingQualifyingBreaks = null;
                            var combineBreakGroups = new List<IDriverLogSection>();
                            // For each sleeper break, the latest partner starting before it and
                            // the earliest partner starting at or after its end are chosen, if
                            // each pair reaches the combined requirement. Example: off duty 10:00
                            // to 13:00 (3h) and sleeper 20:00 to 03:00 (7h) with a 10-hour
                            // requirement. The off-duty section becomes the shift reset, the
                            // sleeper becomes the provision, and the shift is split after the
                            // off-duty section.
                            foreach (var sleeper in sleeperBreaks)
                            {
                                bool IsQualifyingCombinableSection(IDriverLogSection section)
                                {
                                    return section.Start < sleeper.Start && (section.Duration + sleeper.Duration) >= combinedBreakTime;
                                }

                                bool IsQualifyingTrailingCombinableSection(IDriverLogSection section)
                                {
                                    return section.Start >= sleeper.End && (section.Duration + sleeper.Duration) >= combinedBreakTime;
                                }

                                allExistingQualifyingBreaks = shift.Sections?.Where(IsQualifyingOtherSection)?.OrderBy(section => section.Start)?.ToList();

                                IDriverLogSection combinedBreakBaseSection = allExistingQualifyingBreaks?.LastOrDefault(IsQualifyingCombinableSection);
                                IDriverLogSection combinedBreakTrailingSection = allExistingQualifyingBreaks?.FirstOrDefault(IsQualifyingTrailingCombinableSection);

                                // SplitShift does nothing when either section is missing or no
                                // single shift holds both, so a sleeper without a partner on one
                                // side is left alone on that side.
                                SplitShift(cycle as DomainDriverLogCycle, combinedBreakBaseSection as DomainDriverLogSection, sleeper as DomainDriverLogSection);
                                SplitShift(cycle as DomainDriverLogCycle, sleeper as DomainDriverLogSection, combinedBreakTrailingSection as DomainDriverLogSection);

                                combineBreakGroups.AddRange(new[] { combinedBreakBaseSection, combinedBreakTrailingSection });
                            }

                            // Partner candidates from the last sleeper pass that were not paired
                            // go back to plain rest periods, dropping any provision type they
                            // held.
                            var leftovers = allExistingQualifyingBreaks?.Except(combineBreakGroups).Where(section => section is DomainDriverLogSection).Cast<DomainDriverLogSection>();
                            if (leftovers != null && leftovers.Any())
                            {
                                foreach (var leftover in leftovers)
                                {
                                    leftover.SectionType = HosDriverLogSectionType.RestPeriod;
                                }
                            }
                        }
                    }
                }
            }

            return existingCycles;
        }

        internal List<IDriverLogCycle> ApplyIntermediateEvents(List<IDriverLogCycle> cycles, IEnumerable<IStatusEvent> allEvents)
        {
            // Each intermediate event is filed in the newest cycle that started at or before it.
            // Within that cycle it goes to the first shift whose span contains it, both ends
            // inclusive. Events before every cycle or outside every shift of that cycle are
            // dropped.
            var intermediateEvents = allEvents?.Where(entry => entry.EventType == HosEventType.IntermediateLog);
            if (intermediateEvents != null && intermediateEvents.Any())
            {
                foreach (var intermediateEntry in intermediateEvents)
                {
                    // Find a cycle entry that the intermediate entry lands after
                    var applicableCycle = cycles.LastOrDefault(cycle => cycle.Start <= intermediateEntry.EventOccurredOn);
                    // Find a shift entry that the intermediate entry lands in
                    var applicableShift = applicableCycle?.Shifts?.FirstOrDefault(shift => shift.Start <= intermediateEntry.EventOccurredOn && (shift.End == null || shift.End >= intermediateEntry.EventOccurredOn));
                    applicableShift?.IntermediateLogEvents?.Add(intermediateEntry);
                }
            }

            return cycles;
        }

        /// <summary>
        /// Splits a shift's off-duty sections into a series of separate break sections based off ruleset min provision requirements
        /// </summary>
        /// <param name="originalShift"></param>
        /// <param name="hosRules"></param>
        private IDriverLogShift GerrymanderShiftRestSections(DomainDriverLogShift originalShift, IHosCalculationRules hosRules)
        {
            // Length a non-sleeper break needs to pair with a sleeper break: 10 minus 7 gives 3
            // hours.
            var pairedBreakMinDuration = TimeSpan.FromHours(hosRules.MinCombinedOffDutyTimeForProvision.GetValueOrDefault() - hosRules.MinConsecutiveSleeperBerthTimeForProvision.GetValueOrDefault());
            // Candidates are rest periods long enough to pair that mix shift-reset statuses with
            // other break statuses, for example on-duty entries when those count as a break. A
            // section made only of reset statuses needs no cutting.
            var minSplitBreakSections = originalShift?.Sections?.Where(section => section.SectionType == HosDriverLogSectionType.RestPeriod
                                                                && section.Duration >= pairedBreakMinDuration
                                                                && section.Any(entry => hosRules.ShiftResetStatuses.Contains(entry.Status)) // Make sure there's at least one "rest" entry
                                                                && !section.All(entry => hosRules.ShiftResetStatuses.Contains(entry.Status)))?.ToArray();
            if (minSplitBreakSections != null && minSplitBreakSections.Any())
            {
                var originalShiftEntries = originalShift.AllEntries.ToList();

                foreach (var candidate in minSplitBreakSections)
                {
                    // A section's entries form a contiguous slice of the shift's entries, so
                    // positions inside the candidate are candidateStartIndex plus an offset.
                    var candidateStartIndex = originalShiftEntries.IndexOf(candidate[0]);
                    var candidateEventCount = candidate.Count;

                    var shiftResetGroups = new List<DomainDriverLogSection>();
                    var candidateGroups = new List<DomainDriverLogSection>();

                    int i = 0;
                    while (i < candidateEventCount)
                    {
                        // This first search covers the whole candidate. When it finds nothing, the
                        // outer loop only steps i to the end and the candidate stays unsplit; when
                        // it finds a block, the inner loop consumes the rest of the candidate.
                        var resetBlock = GetResetBlock(originalShiftEntries, hosRules.ShiftResetStatuses, pairedBreakMinDuration, HosDriverLogSectionType.SplitSleeperBerthProvision, candidateEventCount, candidateStartIndex);
                        if (resetBlock == null)
                        {
                            i++;
                        }

                        while (resetBlock != null)
                        {
                            // Entries between the current position and the block become a plain
                            // rest period. Example with a 3-hour pairing length: OnDuty 12:00,
                            // OffDuty 12:20, OnDuty 16:00 give a rest period [OnDuty 12:00], a
                            // provision block [OffDuty 12:20] lasting 3h40, and a trailing rest
                            // period [OnDuty 16:00].
                            var expectedBeginningSectionLength = originalShiftEntries.IndexOf(resetBlock.FirstOrDefault()) - candidateStartIndex - i;
                            if (expectedBeginningSectionLength > 0)
                            {
                                var offDutySection = new DomainDriverLogSection(HosDriverLogSectionType.RestPeriod) { CurrentTime = CurrentTime };
                                offDutySection.AddRange(originalShiftEntries.GetRange(candidateStartIndex + i, expectedBeginningSectionLength));
                                candidateGroups.Add(offDutySection);
                                i += expectedBeginningSectionLength;
                            }

                            shiftResetGroups.Add(resetBlock);

                            i += resetBlock.Count;
                            // The next search starts right after the block and covers only what is
                            // left of the candidate.
                            resetBlock = GetResetBlock(originalShiftEntries, hosRules.ShiftResetStatuses, pairedBreakMinDuration, HosDriverLogSectionType.SplitSleeperBerthProvision, candidateEventCount - i, candidateStartIndex + i);

                            if (resetBlock == null && i < candidateEventCount)
                            {
                                var beginningSection = new DomainDriverLogSection(HosDriverLogSectionType.RestPeriod) { CurrentTime = CurrentTime };
                                beginningSection.AddRange(originalShiftEntries.GetRange(candidateStartIndex + i, candidateEventCount - i));
                                candidateGroups.Add(beginningSection);
                                i = candidateEventCount;
                            }
                        }
                    }

                    // The candidate is replaced only if at least one block was found. The pieces
                    // are ordered by start and chained, and the last piece inherits the
                    // candidate's NextSection.
                    if (shiftResetGroups.Any())
                    {
                        originalShift.SectionList.Remove(candidate as DomainDriverLogSection);
                        candidateGroups.AddRange(shiftResetGroups);
                        candidateGroups.Sort((a, b) => DateTimeOffset.Compare(a.Start ?? CurrentTime, b.Start ?? CurrentTime));
                        for (int j = 0; j < candidateGroups.Count - 1; j++)
                        {
                            candidateGroups[j].NextSection = candidateGroups[j + 1];
                        }
                        candidateGroups.Last().NextSection = candidate.NextSection;

                        originalShift.SectionList.AddRange(candidateGroups);
                        // The whole section list is resorted by start so the pieces sit where the
                        // candidate was; a null start sorts as CurrentTime.
                        originalShift.SectionList.Sort((a, b) => DateTimeOffset.Compare(a.Start ?? CurrentTime, b.Start ?? CurrentTime));

                        // The section that pointed at the candidate now points at its first piece.
                        var prevSectionLink = originalShift.Sections.FirstOrDefault(section => section.NextSection == candidate);
                        if (prevSectionLink != null && prevSectionLink is DomainDriverLogSection prevBaseSection)
                        {
                            prevBaseSection.NextSection = candidateGroups.FirstOrDefault();
                        }
                    }
                }
            }

            return originalShift;
        }

        private void SplitShift(DomainDriverLogCycle cycle, DomainDriverLogSection section1, DomainDriverLogSection section2)
        {
            // Only a shift holding both sections is split; otherwise nothing changes.
            var shift = cycle.Shifts?.FirstOrDefault(s => s.Sections.Contains(section1) && s.Sections.Contains(section2));
            if (cycle != null && shift != null && section1 != null && section2 != null)
            {
                // The first section becomes the reset that ends the first shift, and the second
                // becomes the provision break, which starts later and so lands in the second
                // shift.
                section1.SectionType = HosDriverLogSectionType.ShiftReset;
                section2.SectionType = HosDriverLogSectionType.SplitSleeperBerthProvision;

                var firstShift = new DomainDriverLogShift { CurrentTime = CurrentTime };
                // Sections starting at or before the first section stay in the first shift, so the
                // reset closes it, matching what ParseEntries does.
                firstShift.SectionList.AddRange(shift.Sections.Where(section => section.Start <= section1.Start).Cast<DomainDriverLogSection>());
                // Claimed exceptions divide at the reset start, each going to exactly one of the
                // two shifts.
                firstShift.ClaimedExceptions = shift.ClaimedExceptions?.Where(ex => ex.Timestamp <= section1.Start);
                firstShift.DutyExemptions = shift.DutyExemptions?.Where(ex => ex.StartTimestampUtc <= section1.Start);

                var secondShift = new DomainDriverLogShift { CurrentTime = CurrentTime };
                secondShift.SectionList.AddRange(shift.Sections.Where(section => section.Start > section1.Start).Cast<DomainDriverLogSection>());
                secondShift.ClaimedExceptions = shift.ClaimedExceptions?.Where(ex => ex.Timestamp > section1.Start);
                // An exemption that starts before the split and ends after it, or has no end yet,
                // goes to both shifts.
                secondShift.DutyExemptions = shift.DutyExemptions?.Where(ex => ex.EndTimestampUtc == null || ex.EndTimestampUtc > section1.Start);

                if (cycle != null)
                {
                    cycle.ShiftList.Remove(shift);
                    cycle.ShiftList.Add(firstShift);
                    cycle.ShiftList.Add(secondShift);
                    // The cycle's shifts are resorted by start, and a shift with no start sorts
                    // first.
                    cycle.ShiftList.Sort((a, b) => DateTimeOffset.Compare(a.Start ?? DateTimeOffset.MinValue, b.Start ?? DateTimeOffset.MinValue));
                }
            }
        }

        /// <summary>
        /// Adds up the time of the query entries, each lasting until the next entry in allEntries,
        /// and compares the total with maxTimeLimit. It returns a violation, an over-limit warning,
        /// a warning by percentage, or null.
        /// </summary>
        private IViolationWarningBase GetFirstViolationOrWarning(IEnumerable<IOperatorDutyStatusEvent> queryEntries, IEnumerable<IOperatorDutyStatusEvent> allEntries, TimeSpan maxTimeLimit, HosViolationType hosViolationType, DateTimeOffset violationsAsOf, IHosCalculationRules rules, double? warningPercentage = null, IEnumerable<IDriverLogShift> shifts = null)
        {
            // MaxValue marks that the limit has not been crossed yet.
            var violationTimestamp = DateTimeOffset.MaxValue;
            var totalTime = TimeSpan.Zero;
            // Length of the latest unbroken run of counted shift-reset-status time; any counted
            // entry of another status sets it back to zero.
            var secondaryLimitTime = TimeSpan.Zero;
            // The event a violation is tied to: the first driving entry at or after the crossing,
            // or the crossing entry itself inside a logging-exempt shift.
            IOperatorDutyStatusEvent loggingExemptionStartEvent = null;

            // Entries that begin after violationsAsOf do not count.
            queryEntries = queryEntries?.Where(entry => entry.EventOccurredOn <= violationsAsOf);
            var allDeltas = new List<Tuple<DateTimeOffset, DateTimeOffset>>();
            var hasShiftLogExemption = shifts?.Any(shift => shift.LoggingExemption != HosLoggingExemption.None) ?? false;

            // In logging-exempt shifts only driving and on-duty entries count toward the limit.
            if (hasShiftLogExemption)
            {
                foreach (var shift in shifts)
                {
                    if (shift.LoggingExemption != HosLoggingExemption.None)
                    {
                        var excludedShiftEntries = queryEntries.Where(entry => entry.EventOccurredOn >= shift.Start && (shift.End == null || entry.EventOccurredOn <= shift.End) && entry.Status != HosOperatorDutyStatus.Driving && entry.Status != HosOperatorDutyStatus.OnDuty)?.ToArray();
                        if (excludedShiftEntries?.Any() ?? false)
                        {
                            queryEntries = queryEntries.Where(entry => !excludedShiftEntries.Contains(entry));
                        }
                    }
                }
            }

            foreach (var queryEntry in queryEntries)
            {
                // allEntries must be sorted ascending for this to find the next entry. The newest
                // entry runs until violationsAsOf, and every end is capped there: Driving 14:00
                // followed by OffDuty 16:00 with violationsAsOf 15:30 lasts 1.5h.
                var endTime = allEntries.FirstOrDefault(entry => entry.EventOccurredOn > queryEntry.EventOccurredOn)?.EventOccurredOn ?? violationsAsOf;
                endTime = endTime > violationsAsOf ? violationsAsOf : endTime;
                var timeDelta = endTime - queryEntry.EventOccurredOn;
                allDeltas.Add(new Tuple<DateTimeOffset, DateTimeOffset>(queryEntry.EventOccurredOn, endTime));

                // Sleeper entries of ExcludedSleeperBerthMinHours or longer are skipped entirely.
                if (queryEntry.Status != HosOperatorDutyStatus.SleeperBerth || !(timeDelta.TotalHours >= ExcludedSleeperBerthMinHours))
                {
                    // && binds tighter than ||, so the cycle total leaves out off-duty and sleeper
                    // time, while shift, driving and rest totals count every remaining entry.
                    if (queryEntry.Status != HosOperatorDutyStatus.OffDuty && queryEntry.Status != HosOperatorDutyStatus.SleeperBerth || hosViolationType != HosViolationType.Cycle)
                    {
                        totalTime += timeDelta;
                        var resetStatuses = rules.ShiftResetStatuses;
                        if (resetStatuses != null && resetStatuses.Contains(queryEntry.Status))
                        {
                            secondaryLimitTime += timeDelta;
                        }
                        else
                        {
                            secondaryLimitTime = TimeSpan.Zero;
                        }

                        // Runs from the entry where the total first passes the limit until a start
                        // event is found; the crossing time itself is set only once, through the
                        // check on violationTimestamp.
                        if (totalTime > maxTimeLimit && loggingExemptionStartEvent == null)
                        {
                            if (hasShiftLogExemption)
                            {
                                // An entry lying in a logging-exempt shift, or in none of the
                                // given shifts, becomes the start event itself.
                                var activeShiftLogInstructions = shifts?.FirstOrDefault(shift => shift.Start <= queryEntry.EventOccurredOn && (shift.End == null || shift.End >= queryEntry.EventOccurredOn));
                                if (activeShiftLogInstructions == null || activeShiftLogInstructions.LoggingExemption != HosLoggingExemption.None)
                                {
                                    loggingExemptionStartEvent = queryEntry;
                                }
                            }

                            if (loggingExemptionStartEvent == null)
                            {
                                // Otherwise the start event is the first driving entry at or after
                                // the crossing entry, so a limit passed during on-duty work is
                                // tied to later driving. It stays null if no driving follows.
                                loggingExemptionStartEvent = allEntries.FirstOrDefault(entry => entry.Status == HosOperatorDutyStatus.Driving && entry.EventOccurredOn >= queryEntry.EventOccurredOn);
                            }

                            if (violationTimestamp == DateTimeOffset.MaxValue)
                            {
                                // The crossing moment is the end of this entry minus the overflow.
                                // With an 11-hour limit, 10h already counted and driving 14:00 to
                                // 16:00 make 12h, so the limit was passed at 15:00.
                                violationTimestamp = endTime - (totalTime - maxTimeLimit);
                            }
                        }
                    }
                }
            }

            // Overflow over the limit: 1h in the example above.
            var violation = totalTime - maxTimeLimit;
            // A real violation needs a start event before violationsAsOf.
            if (totalTime > maxTimeLimit && loggingExemptionStartEvent != null && loggingExemptionStartEvent.EventOccurredOn < violationsAsOf)
            {
                // When driving starts after the crossing, the violation moves to that start and
                // only time from there on is counted. With a 12-hour limit passed at 18:00 during
                // on-duty work from 06:00 to 19:00 and driving 19:00 to 20:00, the violation
                // starts at 19:00 with 1h. The on-duty pair ending at 19:00 adds nothing.
                if (loggingExemptionStartEvent != null && loggingExemptionStartEvent.EventOccurredOn > violationTimestamp)
                {
                    violationTimestamp = loggingExemptionStartEvent.EventOccurredOn;
                    allDeltas = allDeltas.Where(pair => pair.Item1 >= violationTimestamp || pair.Item2 >= violationTimestamp).ToList();
                    violation = TimeSpan.FromHours(allDeltas.Select(pair => (pair.Item2 - (violationTimestamp > pair.Item1 ? violationTimestamp : pair.Item1)).TotalHours).Sum());
                }
                return new DomainViolation(hosViolationType, violationTimestamp, violation, rules);
            }
            else if (totalTime > maxTimeLimit)
            {
                // Over the limit without a qualifying start event is returned as a warning. For
                // shift and cycle totals, ExceededLimit is cleared when the total minus the
                // trailing reset-status run is within the limit. A 14-hour limit with 15h counted,
                // the last 2h off duty, gives 13h, so ExceededLimit is false.
                var exceededLimit = true;
                if (hosViolationType == HosViolationType.Shift || hosViolationType == HosViolationType.Cycle)
                {
                    if (secondaryLimitTime > TimeSpan.Zero)
                    {
                        exceededLimit = totalTime - secondaryLimitTime > maxTimeLimit;
                    }
                }

                return new DomainViolation(hosViolationType, violationTimestamp, violation, rules)
                {
                    IsWarning = true,
                    ExceededLimit = exceededLimit
                };
            }
            else if (warningPercentage != null && totalTime.TotalSeconds > maxTimeLimit.TotalSeconds * warningPercentage.Value)
            {
                return new DomainWarning(hosViolationType, maxTimeLimit - totalTime, rules);
            }

            // Null when under the warning threshold or when no fraction is given.
            return null;
        }

        /// <summary>
        /// Checks whether the exemption starts within the shift
        /// </summary>
        /// <param name="shift"></param>
        /// <param name="exemption"></param>
        /// <returns></returns>
        internal static bool ContainsExemption(IDriverLogShift shift, IShiftDutyExemption exemption) => exemption.StartTimestampUtc >= shift.Start && (shift.End == null || exemption.StartTimestampUtc <= shift.End);

        /// <summary>
        /// Checks whether the exemption starts before the shift and is still active when the shift starts
        /// </summary>
        /// <param name="shift"></param>
        /// <param name="exemption"></param>
        /// <returns></returns>
        internal static bool ExemptionStartsBeforeMoveInto5GOrEld(IDriverLogShift shift, IShiftDutyExemption exemption) => exemption.StartTimestampUtc < shift.Start && (exemption.EndTimestampUtc == null || exemption.EndTimestampUtc >= shift.Start);

        /// <summary>
        /// Matches a shift with no start time to any exemption that has not ended yet. The two
        /// checks above cannot match it, since their comparisons with a null start are false.
        /// </summary>
        internal static bool ExemptionStartsBeforeMoveInto5GOrEldWithShiftEndingLogEntry(IDriverLogShift shift, IShiftDutyExemption exemption) => shift.Start == null && exemption.EndTimestampUtc == null;

        /// <summary>
        /// Returns as much of a duty status group that matches what's provided from the index provided (if no results are found, the end of the array will be reached and the result will be null)
        /// </summary>
        /// <param name="sortedDutyLogEntries"></param>
        /// <param name="desiredStatuses"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        private DomainDriverLogSection GetResetBlock(List<IOperatorDutyStatusEvent> sortedDutyLogEntries, IEnumerable<HosOperatorDutyStatus> desiredStatuses, TimeSpan minDuration, HosDriverLogSectionType sectionType, int restLogLength, int startIndex)
        {
            // Scans entries from startIndex for restLogLength entries for the first run of desired
            // statuses whose time, from its first entry to the entry after the current one
            // (CurrentTime past the list end), reaches minDuration. A qualifying run keeps growing
            // until a non-matching entry or the window end, and all its entries are returned. With
            // 10 hours and {OffDuty, SleeperBerth}, OffDuty 18:00, SleeperBerth 20:00, Driving
            // 06:00 give 2h, then 12h, and [OffDuty, SleeperBerth] is returned.
            int? desiredStatusIndex = null;
            int? resetStatusIndex = null;
            int resetEntryCount = 0;

            for (int i = startIndex; i < startIndex + restLogLength; i++)
            {
                if (desiredStatuses.Contains(sortedDutyLogEntries[i].Status))
                {
                    resetEntryCount++;
                    if (desiredStatusIndex == null)
                    {
                        desiredStatusIndex = i;
                    }

                    if (resetStatusIndex == null)
                    {
                        // The next entry may lie outside the window, so a run at the window's edge
                        // is timed up to whatever follows it in the full list.
                        var timeDelta = (sortedDutyLogEntries.Count > i + 1 ? sortedDutyLogEntries[i + 1].EventOccurredOn : CurrentTime) - sortedDutyLogEntries[desiredStatusIndex.Value].EventOccurredOn;
                        if (timeDelta >= minDuration)
                        {
                            resetStatusIndex = desiredStatusIndex;
                        }
                    }
                }

                var isLastEntry = startIndex + restLogLength - 1 == i;
                // A run that ends without qualifying is forgotten and the scan looks for the next
                // run.
                if (!desiredStatuses.Contains(sortedDutyLogEntries[i].Status) || isLastEntry)
                {
                    if (resetStatusIndex != null)
                    {
                        // Returns a subsection of the log entries truncated to the start of the desired status and exclusive end at the end of the reset series (whether it's invalidated by a new status or goes through the end) 
                        var resultSection = new DomainDriverLogSection(sectionType) { CurrentTime = CurrentTime };
                        resultSection.AddRange(sortedDutyLogEntries.GetRange(resetStatusIndex.Value, resetEntryCount));
                        return resultSection;
                    }
                    else
                    {
                        desiredStatusIndex = null;
                        resetEntryCount = 0;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Decides what break, if any, starts at index, trying cycle reset first, then shift reset,
        /// then a split sleeper candidate, then an ordinary rest period.
        /// </summary>
        private DomainDriverLogSection GetResetSection(List<IOperatorDutyStatusEvent> sortedDutyLogEntries, IHosCalculationRules rules, IEnumerable<HosOperatorDutyStatus> allBreakStatuses, int index, int? overrideBreakMinutes = null)
        {
            var queryEntries = new List<IOperatorDutyStatusEvent>();

            // A non-break status never starts a section.
            if (!allBreakStatuses.Contains(sortedDutyLogEntries[index].Status))
            {
                return null;
            }

            // Collects the unbroken run of break statuses starting here; its length bounds every
            // block search below.
            for (int i = index; i < sortedDutyLogEntries.Count && allBreakStatuses.Contains(sortedDutyLogEntries[i].Status); i++)
            {
                queryEntries.Add(sortedDutyLogEntries[i]);
            }

            int length = queryEntries.Count;

            if (rules.MinCycleResetHours != null)
            {
                var resetCycleSection = GetResetBlock(sortedDutyLogEntries, rules.CycleResetStatuses, TimeSpan.FromHours(rules.MinCycleResetHours.Value), HosDriverLogSectionType.CycleReset, length, index);
                // A cycle reset is taken only if it starts at this entry. One found later in the
                // run shortens the window to end before it, so the earlier part is judged alone
                // and the cycle reset can be found once the loop reaches its first entry. IndexOf
                // gives -1 for no block, which leaves the length unchanged.
                if (resetCycleSection?.FirstOrDefault() == sortedDutyLogEntries[index])
                {
                    return resetCycleSection;
                }
                else
                {
                    var minLengthCandidate = queryEntries.IndexOf(resetCycleSection?.FirstOrDefault());
                    if (minLengthCandidate > 0)
                    {
                        length = minLengthCandidate;
                    }
                }
            }

            var resetShiftSection = GetResetBlock(sortedDutyLogEntries, rules.ShiftResetStatuses, TimeSpan.FromHours(rules.MinShiftResetHours), HosDriverLogSectionType.ShiftReset, length, index);
            // The same rule holds for a shift reset: only one starting here is taken, and a later
            // one cuts the window short.
            if (resetShiftSection?.FirstOrDefault() == sortedDutyLogEntries[index])
            {
                return resetShiftSection;
            }
            else
            {
                var minLengthCandidate = queryEntries.IndexOf(resetShiftSection?.FirstOrDefault());
                if (minLengthCandidate > 0)
                {
                    length = minLengthCandidate;
                }
            }

            // The sleeper-only block is typed RestPeriod here. It is recognised as a split-sleeper
            // candidate later, by duration and by having only sleeper entries.
            if (rules.MinCombinedOffDutyTimeForProvision > 0 && rules.MinConsecutiveSleeperBerthTimeForProvision > 0 && sortedDutyLogEntries[index].Status == HosOperatorDutyStatus.SleeperBerth)
            {
                // Tried only when this entry is itself a sleeper status; the block then holds
                // sleeper entries only.
                var splitShiftSection = GetResetBlock(sortedDutyLogEntries, new[] { HosOperatorDutyStatus.SleeperBerth }, TimeSpan.FromHours(rules.MinConsecutiveSleeperBerthTimeForProvision.Value), HosDriverLogSectionType.RestPeriod, length, index);
                if (splitShiftSection != null)
                {
                    return splitShiftSection;
                }
            }

            if ((overrideBreakMinutes ?? rules.MandatoryBreakMinutes) != null)
            {
                // An override of 0 minutes makes any break status run qualify as a RestPeriod
                // section.
                return GetResetBlock(sortedDutyLogEntries, allBreakStatuses, TimeSpan.FromMinutes(overrideBreakMinutes ?? rules.MandatoryBreakMinutes.Value), HosDriverLogSectionType.RestPeriod, length, index);
            }

            // With no break length configured, the entry stays in the active section.
            return null;
        }

        private TimeSpan GetExceptionOffset(IDriverLogShift shift, HosViolationType offsetType)
        {
            // The largest offset among the shift's claimed exceptions wins; offsets are not added
            // together. With shift offsets of 2h and 1h the limit grows by 2h.
            if (shift != null && (shift.ClaimedExceptions?.Any() ?? false))
            {
                return shift.ClaimedExceptions?.Max(ex => GetClaimedExceptionOffset(ex, offsetType)) ?? TimeSpan.Zero;
            }

            return TimeSpan.Zero;
        }

        private static TimeSpan GetClaimedExceptionOffset(IClaimedShiftDutyException claimedException, HosViolationType offsetType)
        {
            // Only shift and driving limits have offsets; every other violation type gets zero, as
            // does an exception with no details.
            if (offsetType == HosViolationType.Shift)
            {
                return claimedException?.Exception?.ShiftTimeLimitOffset ?? TimeSpan.Zero;
            }

            if (offsetType == HosViolationType.Driving)
            {
                return claimedException?.Exception?.DriveTimeLimitOffset ?? TimeSpan.Zero;
            }

            return TimeSpan.Zero;
        }

        private void ValidateAndAddToViolationWarnings(ICollection<IViolationWarningBase> existing, IViolationWarningBase violationWarning, IDriverLogCycle cycle, bool requireNextEntryForViolation)
        {
            // Applies only to real violations when the caller asks for a following entry; warnings
            // are added unchanged.
            if (requireNextEntryForViolation && !violationWarning.IsWarning)
            {
                // Cancel if no further entry to associate the violation event to
                var orderedEntries = cycle.AllEntries;
                // A violation with no cycle entry after its timestamp becomes a warning. It stays
                // a violation if the newest entry is a driving status change stamped exactly at
                // the violation time, or if an intermediate log event comes after it.
                if (orderedEntries.FirstOrDefault(entry => entry.EventOccurredOn > violationWarning.Timestamp) == null)
                {
                    var lastEntry = orderedEntries?.LastOrDefault();
                    var isOngoing = lastEntry?.EventOccurredOn == violationWarning.Timestamp && lastEntry != null && lastEntry.EventType == HosEventType.OperatorDutyStatusChange && lastEntry?.Status == HosOperatorDutyStatus.Driving;

                    var hasIntermediateEntry = cycle?.Shifts?.SelectMany(shift => shift.IntermediateLogEvents).FirstOrDefault(entry => entry.EventOccurredOn > violationWarning.Timestamp) != null;
                    if (!hasIntermediateEntry && !isOngoing)
                    {
                        if (violationWarning is DomainViolation violationResult)
                        {
                            violationResult.IsWarning = true;
                        }
                    }
                }
            }

            // The result is added in every case; only its warning flag may have changed.
            existing.Add(violationWarning);
        }
    }
}
