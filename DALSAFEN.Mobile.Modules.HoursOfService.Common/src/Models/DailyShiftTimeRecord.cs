using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// On-duty time of one day of the week summary; the row with IsCycleTotal holds the cycle
    /// total instead.
    /// </summary>
    public class DailyShiftTimeRecord
    {
        public DateTime Date { get; }
        public TimeSpan Duration { get; }
        public bool IsCycleTotal { get; }
        public bool ContainsCycleReset { get; set; }
        public bool ContainsViolation { get; set; }

        public DailyShiftTimeRecord(DateTime date, TimeSpan duration, bool isIncludedInCycleTime = false)
        {
            Date = date;
            Duration = duration;
            IsCycleTotal = isIncludedInCycleTime;
        }
    }
}
