/*
 * Reports the ignition state with its timestamp and a separate last-ignition-event time.
 */
using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IIgnitionStateChangeMessage
    {
        bool IgnitionOn { get; }
        DateTimeOffset Timestamp { get; }
        DateTimeOffset LastIgnitionEventTime { get; }
    }
}
