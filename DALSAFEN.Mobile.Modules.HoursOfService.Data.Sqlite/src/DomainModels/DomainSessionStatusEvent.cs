/*
 * Holds one session status event as plain settable properties implementing ISessionStatusEvent,
 * adding no behavior or validation of its own.
 */
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.DomainModels
{
    internal class DomainSessionStatusEvent : ISessionStatusEvent
    {
        public HosSessionStatus Status { get; set; }
        public int OperatorId { get; set; }
        public int EventCode { get; set; }
        public DateTimeOffset EventOccurredOn { get; set; }
        public HosEventType EventType { get; set; }
    }
}
