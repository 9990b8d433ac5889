/*
 * A cached value stamped with its time, which callers can force to expire.
 */
using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IDatedCache<T>
    {
        T Value { get; }
        DateTimeOffset Timestamp { get; }

        void ForceExpire();
    }
}
