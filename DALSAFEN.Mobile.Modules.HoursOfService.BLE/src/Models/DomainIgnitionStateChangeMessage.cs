/*
 * Carries one ignition change: whether ignition is now on, when the change was observed, and the
 * time of the last ignition event.
 */
using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.BLE.Models
{
    internal class DomainIgnitionStateChangeMessage : Common.Models.IIgnitionStateChangeMessage
    {
        public bool IgnitionOn { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public DateTimeOffset LastIgnitionEventTime { get; set; }
    }
}
