/*
 * Holds one driver duty status event as plain settable properties behind the shared
 * IOperatorDutyStatusEvent interface, with no logic or checks of its own.
 */
using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.DomainModels
{
    internal class DomainDriverDutyStatusEvent : IOperatorDutyStatusEvent
    {
        public HosOperatorDutyStatus Status { get; set; }
        public bool AutomaticallyRecorded { get; set; }
        public int OperatorId { get; set; }
        public int EventCode { get; set; }
        public DateTimeOffset EventOccurredOn { get; set; }
        public HosEventType EventType { get; set; }
    }
}
