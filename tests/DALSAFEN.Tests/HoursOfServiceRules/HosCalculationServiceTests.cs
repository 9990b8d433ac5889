using System;
using System.Collections.Generic;
using System.Linq;
using DALSAFEN.Shared.HoursOfService.Business.Models;
using DALSAFEN.Shared.HoursOfService.Business.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using Xunit;

namespace DALSAFEN.Tests.HoursOfServiceRules
{
    /// <summary>
    /// The rule engine (HosCalculationService) on a driver's log, as BaseDriverLogService and
    /// ViolationsService call it: parse into cycles, then status timers and violations.
    /// </summary>
    public class HosCalculationServiceTests
    {
        /// <summary>US property-carrying rules: 11 h driving, 14 h shift, 8 h before a 30-min break,
        /// 10 h shift reset, 70 h / 8 days with a 34 h reset, 8 + 2 sleeper-berth split.</summary>
        private class UsRules : BaseHosCalculationRules
        {
            public UsRules()
            {
                WeekDurationDays = 8;
                MaxOnDutyHoursPerCycle = 70;
                MaxDrivingHoursPerShift = 11;
                MaxDutyHoursPerShift = 14;
                MinShiftResetHours = 10;
                MaxDutyHoursBeforeRest = 8;
                MandatoryBreakMinutes = 30;
                MinCycleResetHours = 34;
                MinConsecutiveSleeperBerthTimeForProvision = 8;
                MinCombinedOffDutyTimeForProvision = 10;
                OnDutyCountsForRest = true;
                AllowSleeperBerthProvision = true;
            }
        }

        private static readonly DateTimeOffset Day0 = new DateTimeOffset(2026, 6, 1, 0, 0, 0, TimeSpan.Zero);

        private static DateTimeOffset At(int day, double hours) => Day0.AddDays(day).AddHours(hours);

        private static IStatusEvent Status(HosOperatorDutyStatus status, int day, double hours) =>
            new DomainOperatorDutyStatusEvent { EventType = HosEventType.OperatorDutyStatusChange, Status = status, EventOccurredOn = At(day, hours) };

        private const HosOperatorDutyStatus Off = HosOperatorDutyStatus.OffDuty;
        private const HosOperatorDutyStatus On = HosOperatorDutyStatus.OnDuty;
        private const HosOperatorDutyStatus Drive = HosOperatorDutyStatus.Driving;
        private const HosOperatorDutyStatus Sleeper = HosOperatorDutyStatus.SleeperBerth;

        private static (HosCalculationService service, IDriverLogCycle cycle) Parse(DateTimeOffset now, IHosCalculationRules rules, params IStatusEvent[] log)
        {
            var service = new HosCalculationService { CurrentTime = now };
            var cycle = service.ParseDriverLogIntoLatestCycle(log, rules, new DutyExceptionDefinitionService().GetAllDefinedDutyExemptionTypes(), null);
            return (service, cycle);
        }

        [Fact]
        public void DayOfDrivingGivesRemainingDrivingShiftAndBreakTimes()
        {
            var rules = new UsRules();
            // 15 min pre-trip, 5 h driving, 30-min break, 2 h driving so far.
            var (service, cycle) = Parse(At(0, 13.75), rules,
                Status(Off, 0, 0), Status(On, 0, 6), Status(Drive, 0, 6.25), Status(Off, 0, 11.25), Status(Drive, 0, 11.75));

            var status = service.CalculateOperatorStatus(cycle, rules);

            Assert.Equal(TimeSpan.FromHours(4), status.DrivingTimer.RemainingTime);
            Assert.Equal(TimeSpan.FromHours(6.25), status.ShiftTimer.RemainingTime);
            // The 30-min break restarted the count towards the next required break.
            Assert.Equal(TimeSpan.FromHours(6), status.RestRequiredTimer.RemainingTime);
            Assert.Equal(TimeSpan.FromHours(62.75), status.CycleTimer.RemainingTime);
            Assert.Empty(service.GetViolations(cycle, rules, null, 0.9));
        }

        [Fact]
        public void LongDayGivesDrivingWarningAt90PercentThenDrivingAndShiftViolations()
        {
            var rules = new UsRules();
            var morning = new[] { Status(Off, 0, 0), Status(Drive, 0, 5), Status(Off, 0, 10), Status(Drive, 0, 10.5) };

            // 10 of 11 driving hours used at 15:30.
            var (service, cycle) = Parse(At(0, 15.5), rules, morning);
            var warning = Assert.Single(service.GetViolations(cycle, rules, null, 0.9));
            Assert.Equal(HosViolationType.Driving, warning.ViolationType);
            Assert.True(warning.IsWarning);
            Assert.Equal(TimeSpan.FromHours(1), warning.WarningTimeRemaining);

            // Driving resumed at 18:00 after 11 h and went on past the 14 h shift end at 19:00.
            (service, cycle) = Parse(At(0, 21), rules, morning.Concat(new[] { Status(On, 0, 16.5), Status(Drive, 0, 18), Status(Off, 0, 20) }).ToArray());
            var violations = service.GetViolations(cycle, rules, null, 0.9).OrderBy(v => v.ViolationType).ToList();

            Assert.Equal(new[] { HosViolationType.Shift, HosViolationType.Driving }, violations.Select(v => v.ViolationType));
            Assert.All(violations, v => Assert.False(v.IsWarning));
            Assert.Equal(At(0, 19), violations[0].Timestamp);
            Assert.Equal(At(0, 18), violations[1].Timestamp);
            Assert.Equal(TimeSpan.FromHours(2), violations[1].Duration);
            Assert.Equal("Driver drove 2 hours beyond 11 hours following 10 hours off duty.", violations[1].Description);
        }

        [Fact]
        public void RestBreakViolationAsOfAPastTimeRunsToThatTime()
        {
            var rules = new UsRules();
            // Driving since 06:00 with no break, still driving at 18:00; violations as of 16:00.
            var (service, cycle) = Parse(At(0, 18), rules, Status(Off, 0, 0), Status(Drive, 0, 6));

            var violation = Assert.Single(service.GetViolations(cycle, rules, At(0, 16)));

            Assert.Equal(HosViolationType.Rest, violation.ViolationType);
            Assert.Equal(At(0, 14), violation.Timestamp);
            Assert.Equal(TimeSpan.FromHours(2), violation.Duration);
        }

        [Fact]
        public void ThirtyFourHoursOffRestartsTheCycleAndThirtyThreeDoNot()
        {
            var rules = new UsRules();

            var (service, cycle) = Parse(At(2, 4), rules, Status(Off, 0, 0), Status(Drive, 0, 6), Status(Off, 0, 16), Status(Drive, 2, 2));
            Assert.Equal(At(2, 2), cycle.Start);
            Assert.Equal(TimeSpan.FromHours(2), service.CalculateOperatorStatus(cycle, rules).CycleTimer.UsedTime);

            (service, cycle) = Parse(At(2, 3), rules, Status(Off, 0, 0), Status(Drive, 0, 6), Status(Off, 0, 16), Status(Drive, 2, 1));
            Assert.Equal(At(0, 6), cycle.Start);
            Assert.Equal(2, cycle.Shifts.Count());
            Assert.Equal(TimeSpan.FromHours(12), service.CalculateOperatorStatus(cycle, rules).CycleTimer.UsedTime);
        }

        [Fact]
        public void SleeperBerthSplitStartsTheShiftAtTheSleeperEnd()
        {
            // 8 h driving, 8 h sleeper, 3 h driving, 2 h off, 2 h driving: 13 h driving in all.
            var log = new[] { Status(Off, 0, 0), Status(Drive, 0, 6), Status(Sleeper, 0, 14), Status(Drive, 0, 22), Status(Off, 1, 1), Status(Drive, 1, 3) };

            var rules = new UsRules();
            var (service, cycle) = Parse(At(1, 5), rules, log);
            var status = service.CalculateOperatorStatus(cycle, rules);

            // The 8 h sleeper and the 2 h off pair up: the shift counts from 22:00.
            Assert.Equal(At(0, 22), cycle.Shifts.Last().Start);
            Assert.Equal(TimeSpan.FromHours(5), status.DrivingTimer.UsedTime);
            Assert.Equal(TimeSpan.FromHours(5), status.ShiftTimer.UsedTime);
            Assert.Empty(service.GetViolations(cycle, rules, null, 0.9));

            // Without the provision the same log is one 13 h driving shift.
            var noSplit = new UsRules { MinConsecutiveSleeperBerthTimeForProvision = null };
            (service, cycle) = Parse(At(1, 5), noSplit, log);
            Assert.Equal(TimeSpan.FromHours(13), service.CalculateOperatorStatus(cycle, noSplit).DrivingTimer.UsedTime);
            Assert.Contains(service.GetViolations(cycle, noSplit, null, 0.9), v => v.ViolationType == HosViolationType.Driving && !v.IsWarning);
        }

        [Fact]
        public void SleeperBerthPairedWithBreaksBeforeAndAfterLeavesTheLaterBreakOutOfTheShift()
        {
            // As above with a 2 h break at 09:00 too: the sleeper pairs with both 2 h breaks, and
            // the later one stays out of the shift as before.
            var rules = new UsRules();
            var (service, cycle) = Parse(At(1, 5), rules,
                Status(Off, 0, 0), Status(Drive, 0, 6), Status(Off, 0, 9), Status(Drive, 0, 11), Status(Sleeper, 0, 14),
                Status(Drive, 0, 22), Status(Off, 1, 1), Status(Drive, 1, 3));

            Assert.Equal(At(0, 22), cycle.Shifts.Last().Start);
            Assert.Equal(TimeSpan.FromHours(5), service.CalculateOperatorStatus(cycle, rules).ShiftTimer.UsedTime);
        }

        [Fact]
        public void SleeperBerthSplitKeepsAnOpenDutyExemptionOnTheCurrentShift()
        {
            // The log of SleeperBerthSplitStartsTheShiftAtTheSleeperEnd, with yard move claimed at
            // 07:00 and not yet cleared.
            var yardMove = new DomainStatusEvent { EventType = HosEventType.DutyExemptionChange, EventCode = (int)HosDutyExemption.YardMove, EventOccurredOn = At(0, 7) };
            var rules = new UsRules();
            var (service, cycle) = Parse(At(1, 5), rules,
                Status(Off, 0, 0), Status(Drive, 0, 6), yardMove, Status(Sleeper, 0, 14), Status(Drive, 0, 22), Status(Off, 1, 1), Status(Drive, 1, 3));

            Assert.Equal(At(0, 22), cycle.Shifts.Last().Start);
            Assert.Equal(At(0, 7), service.CalculateOperatorStatus(cycle, rules).ActiveDutyExemption?.StartTimestampUtc);
        }
    }
}
