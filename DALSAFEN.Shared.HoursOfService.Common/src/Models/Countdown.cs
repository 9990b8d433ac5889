using System;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Represents information about remaining time in a given HOS category, including time remaining.
    /// </summary>
    public class Countdown
    {
        /// <summary>
        /// Gets the remaining time.
        /// </summary>
        public TimeSpan RemainingTime => MaxTime - UsedTime;

        /// <summary>
        /// Gets or sets the maximum time for this countdown.
        /// </summary>
        public TimeSpan MaxTime { get; set; }

        /// <summary>
        /// Gets or sets the used hours for this countdown.
        /// </summary>
        public TimeSpan UsedTime { get; set; }

        /// <summary>
        /// Gets a value indicating whether time has expired.
        /// </summary>
        public bool IsOver => RemainingTime <= TimeSpan.Zero;

        /// <summary>
        /// Initializes a new instance of the <see cref="Countdown"/> class.
        /// </summary>
        public Countdown()
        {
            // default ctor
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Countdown"/> class.
        /// </summary>
        /// <param name="maxTimeHours">The maximum amount of hours for this countdown.</param>
        /// <param name="usedHours">The number of hours used in this countdown.</param>
        /// <param name="currentOffDutyHours">The current number of off-duty hours resting done in the current rest cycle.</param>
        public Countdown(double maxTimeHours, double usedHours = 0, double currentOffDutyHours = 0)
        {
            // Hours may be fractional: 10.5 gives a MaxTime of 10:30:00. currentOffDutyHours is
            // accepted but never stored.
            MaxTime = TimeSpan.FromHours(maxTimeHours);
            // No clamping is done, so UsedTime may exceed MaxTime; for example a maximum of 11
            // with 12 used gives a RemainingTime of -1 hour and IsOver true.
            UsedTime = TimeSpan.FromHours(usedHours);
        }
    }
}
