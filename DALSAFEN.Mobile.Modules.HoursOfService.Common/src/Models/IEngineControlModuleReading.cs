/*
 * One timestamped engine reading of speed and RPM, with odometer and total engine hour values that
 * may be null.
 */
using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IEngineControlModuleReading
    {
        float Speed { get; }
        decimal? EngineOdometer { get; }
        decimal? DerivedOdometer { get; }
        ushort RPM { get; }
        decimal? TotalEngineHours { get; }

        DateTimeOffset Timestamp { get; }
    }
}
