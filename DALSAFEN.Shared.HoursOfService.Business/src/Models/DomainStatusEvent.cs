/*
 * A plain mutable record of one status event: the operator, the event type, an integer event code
 * and when it occurred, with no validation.
 */
using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Shared.HoursOfService.Business.Models
{
    internal class DomainStatusEvent : IStatusEvent
    {
        public int OperatorId { get; set; }
        public HosEventType EventType { get; set; }
        public int EventCode { get; set; }
        public DateTimeOffset EventOccurredOn { get; set; }
    }
}
