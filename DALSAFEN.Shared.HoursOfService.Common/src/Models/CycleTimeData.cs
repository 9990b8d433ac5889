using System;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Holds cycle time data.
    /// </summary>
    public class CycleTimeData
    {
        /// <summary>
        /// Gets or sets the duration of the cycle.
        /// </summary>
        public TimeSpan Duration { get; set; }
        /// <summary>
        /// Gets or sets the timestamp of the indicated violation time.
        /// </summary>
        public DateTimeOffset? ViolationTimestamp { get; set; }
    }
}
