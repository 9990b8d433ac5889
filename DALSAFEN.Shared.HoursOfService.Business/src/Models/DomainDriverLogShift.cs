/*
 * Builds the timing figures for one shift from an ordered chain of sections, each a list of duty
 * status events. Every status event lasts until the next event later in time across the whole
 * shift. The last one closes at the first event of the section after the shift's last section, or
 * at CurrentTime if there is none. Driving time and the first driving time come only from active
 * duty sections. Shift time adds rest sections unless a logging exemption is set, and then
 * subtracts long sleeper berth stretches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Shared.HoursOfService.Business.Models
{
    /// <summary>
    /// Composition of multiple driver log entry sections that define a driver log
    /// </summary>
    internal class DomainDriverLogShift : IDriverLogShift
    {
        private DateTimeOffset? _currentTimestamp;
        internal DateTimeOffset CurrentTime
        {
            get { return _currentTimestamp ?? DateTimeOffset.UtcNow; }
            set
            {
                if (value > DateTimeOffset.MinValue)
                {
                    _currentTimestamp = value;
                }
            }
        }

        public List<DomainDriverLogSection> SectionList { get; set; } = new List<DomainDriverLogSection>();
        public IEnumerable<IDriverLogSection> Sections => SectionList;

        public IEnumerable<IOperatorDutyStatusEvent> AllEntries => Sections?.SelectMany(entry => entry);

        public ICollection<IStatusEvent> IntermediateLogEvents { get; private set; } = new List<IStatusEvent>();

        public IEnumerable<IClaimedShiftDutyException> ClaimedExceptions { get; set; }

        public IEnumerable<IShiftDutyExemption> DutyExemptions { get; set; }

        public DateTimeOffset? Start => Sections?.FirstOrDefault()?.Start;

        /// <summary>
        /// This is null when the last section has no linked NextSection, which marks a shift that
        /// is still open.
        /// </summary>
        public DateTimeOffset? End => Sections?.LastOrDefault()?.NextSection?.Start;

        /// <summary>
        /// Minimum number of hours for a single splitter sleeper berth
        /// period to be excluded from the shift
        /// </summary>
        private int ExcludedSleeperBerthMinHours = 8;

        public HosLoggingExemption LoggingExemption { get; set; }

        /// <summary>
        /// Counts only Driving entries inside ActiveDutyPeriod sections. Each entry still runs until the
        /// next entry anywhere in the shift, or the next shift's first entry.
        /// </summary>
        public TimeSpan? GetTotalDrivingTime()
        {
            var drivingSections = Sections?.Where(section => section.SectionType == HosDriverLogSectionType.ActiveDutyPeriod);

            return GetTimeSpentInStatus(
                (drivingSections != null) ? drivingSections.SelectMany<IDriverLogSection, IOperatorDutyStatusEvent>(section => section) : null,
                HosOperatorDutyStatus.Driving);
        }

        /// <summary>
        /// Unlike driving time, this counts OnDuty events in every section, rest sections included.
        /// </summary>
        public TimeSpan GetTotalOnDutyTime()
        {
            return GetTimeSpentInStatus(AllEntries, HosOperatorDutyStatus.OnDuty);
        }

        public TimeSpan? GetShiftTime()
        {
            TimeSpan shiftTime = TimeSpan.Zero;

            // Throws if Sections is null, unlike the null-tolerant members above.
            var shiftSeconds = Sections
                .Where(section => section.SectionType == HosDriverLogSectionType.ActiveDutyPeriod)
                .Sum(section => (section.Duration ?? TimeSpan.Zero).TotalSeconds);


            // Only with no logging exemption do rest sections count toward the shift. Example: 10
            // h active plus 9 h rest holding one 9 h sleeper berth stretch gives 10 + 9 − 9 = 10
            // h. With an exemption the result is just the 10 h active.
            if (LoggingExemption == HosLoggingExemption.None)
            {
                var restSeconds = Sections
                    .Where(section => section.SectionType == HosDriverLogSectionType.RestPeriod)
                    .Sum(section => (section.Duration ?? TimeSpan.Zero).TotalSeconds);

                var excludedResting = GetExcludedSleeperBerthPeriods();

                shiftTime = TimeSpan.FromSeconds(shiftSeconds + restSeconds) - excludedResting;
            }
            else
            {
                shiftTime = TimeSpan.FromSeconds(shiftSeconds);
            }

            return shiftTime;
        }

        public DateTimeOffset? GetFirstDrivingTimeAfter(DateTimeOffset start)
        {
            // The match is the first qualifying event in section order, so this is the earliest
            // one only if the sections are in time order.
            return Sections?.Where(section => section.SectionType == HosDriverLogSectionType.ActiveDutyPeriod)
                .SelectMany(section => section)?.FirstOrDefault(entry => entry.Status == HosOperatorDutyStatus.Driving
                     && entry.EventOccurredOn > start)?.EventOccurredOn;
        }

        private IEnumerable<IOperatorDutyStatusEvent> GetAllEntriesAndNextShiftFirstEntry()
        {
            var statusEntries = Sections?.SelectMany(entry => entry)?.ToList();

            // Adding the next shift's first event lets this shift's last status end where the next
            // shift begins, instead of running on to CurrentTime.
            var firstEntryNextShift = Sections?.LastOrDefault()?.NextSection?.FirstOrDefault();

            if(firstEntryNextShift != null)
                statusEntries.Add(firstEntryNextShift);

            return statusEntries;
        }

        private TimeSpan GetExcludedSleeperBerthPeriods()
        {
            var sleeperBerthSections = Sections.Where(section => section.SectionType == HosDriverLogSectionType.RestPeriod);

            var excludedResting = TimeSpan.Zero;

            var allEntries = GetAllEntriesAndNextShiftFirstEntry();

            foreach (var section in sleeperBerthSections)
            {
                var sleeperEntries = section.Where(log => log.Status == HosOperatorDutyStatus.SleeperBerth);

                foreach (var sleeperBerthEntry in sleeperEntries)
                {
                    // This takes the first event in list order that is later than the sleeper
                    // entry, which is its true successor only when entries are in time order. An
                    // entry with no later event runs to CurrentTime.
                    var nextEntryEventOccurredTime = allEntries
                        .FirstOrDefault(entry => entry.EventOccurredOn > sleeperBerthEntry.EventOccurredOn)?.EventOccurredOn ?? CurrentTime;

                    var sleeperBerthTime = nextEntryEventOccurredTime - sleeperBerthEntry.EventOccurredOn;

                    // Example: sleeper berth from 22:00 with the next event at 07:00 is 9 h, which
                    // is at least 8 and is excluded; a 6 h stretch stays counted.
                    if (sleeperBerthTime.TotalHours >= ExcludedSleeperBerthMinHours)
                    {
                        excludedResting += sleeperBerthTime;
                    }
                }
            }

            return excludedResting;
        }

        private TimeSpan GetTimeSpentInStatus(IEnumerable<IOperatorDutyStatusEvent> entries, HosOperatorDutyStatus targetStatus)
        {
            TimeSpan timeSpent = TimeSpan.Zero;

            // A null entries sequence gives zero, because the loop below falls back to an empty
            // sequence.
            var statusEntries = entries?.Where(log => log.Status == targetStatus);

            var allEntries = GetAllEntriesAndNextShiftFirstEntry();

            foreach (var statusEntry in statusEntries ?? Enumerable.Empty<IOperatorDutyStatusEvent>())
            {
                var nextEntry = allEntries?.FirstOrDefault(entry => entry.EventOccurredOn > statusEntry.EventOccurredOn);

                // Each matching event is measured against the full shift list, so the span can end
                // at an event of another status or another section.
                timeSpent += (nextEntry?.EventOccurredOn ?? CurrentTime) - statusEntry.EventOccurredOn;
            }

            return timeSpent;
        }
    }
}
