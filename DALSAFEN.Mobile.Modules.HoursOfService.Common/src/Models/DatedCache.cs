using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// A cached value with the time it was read.
    /// </summary>
    public class DatedCache<T> : IDatedCache<T>
    {
        public T Value { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Makes the value as old as it can be, so the next check refreshes it.
        /// </summary>
        public void ForceExpire()
        {
            Timestamp = DateTimeOffset.MinValue;
        }
    }
}
