/*
 * Views a log entry as a duty-status event. Status is cast to and from the inherited EventCode
 * integer, so writing one changes the other, and AutomaticallyRecorded is derived from
 * RecordOrigin.
 */
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels
{
    internal class DomainDriverDutyStatusEvent : DomainDriverLogEntry, IOperatorDutyStatusEvent
    {
        public HosOperatorDutyStatus Status
        {
            get => (HosOperatorDutyStatus)EventCode;
            set => EventCode = (int)value;
        }

        public bool AutomaticallyRecorded => RecordOrigin == HosRecordOrigin.AutomaticallyRecorded;
    }
}
