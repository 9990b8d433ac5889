/*
 * Session status change event for an operator; EventType is fixed, and EventCode is the underlying
 * integer of the settable Status.
 */
using Shared = DALSAFEN.Shared.HoursOfService;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels
{
    internal class DomainSessionStatusEvent : Shared::Common.Models.ISessionStatusEvent
    {
        public int OperatorId { get; set; }
        public Shared::Common.Enums.HosSessionStatus Status { get; set; }
        public Shared::Common.Enums.HosEventType EventType => Shared::Common.Enums.HosEventType.SessionStatusChange;
        public int EventCode => (int)Status;
        public System.DateTimeOffset EventOccurredOn { get; set; }
    }
}
