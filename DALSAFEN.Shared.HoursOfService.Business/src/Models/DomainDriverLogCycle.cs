using System;
using System.Collections.Generic;
using System.Linq;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Shared.HoursOfService.Business.Models
{
    /// <summary>
    /// Contain a set of operator duty status entries for a cycle
    /// </summary>
    internal class DomainDriverLogCycle : IDriverLogCycle
    {
        private DateTimeOffset? _currentTimestamp;
        /// <summary>
        /// Same rule as the shift clock: unset means the live UTC clock, and MinValue is ignored.
        /// </summary>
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

        public List<IDriverLogShift> ShiftList { get; set; } = new List<IDriverLogShift>();

        public IEnumerable<IDriverLogShift> Shifts => ShiftList;

        public IEnumerable<IOperatorDutyStatusEvent> AllEntries => Shifts?.SelectMany(shift => shift.AllEntries);

        public DateTimeOffset? CycleResetTime { get; set; }

        public DateTimeOffset? Start => Shifts?.FirstOrDefault()?.Start;

        /// <summary>
        /// Sums every Driving and OnDuty entry across all shifts. Each entry lasts until the next
        /// entry in the cycle, whatever shift that entry belongs to. Example: on duty at 06:00 and
        /// driving at 07:00, with the next entry at 12:00, gives 6 hours.
        /// </summary>
        public TimeSpan GetCycleTime()
        {
            TimeSpan cycleTime = TimeSpan.Zero;

            int entryCount = AllEntries?.Count() ?? 0;

            for (int i = 0; i < entryCount; i++)
            {
                var currentEntry = AllEntries.ElementAt(i);

                if (currentEntry.Status == Common.Enums.HosOperatorDutyStatus.Driving
                    || currentEntry.Status == Common.Enums.HosOperatorDutyStatus.OnDuty)
                {

                    // Entries are taken as already in time order. A later entry with an earlier
                    // time would give a negative span here.
                    if (i + 1 < entryCount)
                    {
                        cycleTime += AllEntries.ElementAt(i + 1).EventOccurredOn - currentEntry.EventOccurredOn;
                    }
                    else
                    {
                        // The last entry is still open, so it runs to CurrentTime.
                        cycleTime += CurrentTime - currentEntry.EventOccurredOn;
                    }
                }
            }

            return cycleTime;
        }

        public TimeSpan? GetTotalDrivingTime()
        {
            // A shift that reports no driving time counts as zero. With no shifts the result is
            // zero rather than null.
            return TimeSpan.FromSeconds(Shifts?.Sum(shift => shift.GetTotalDrivingTime()?.TotalSeconds ?? 0) ?? 0);
        }

    }
}
