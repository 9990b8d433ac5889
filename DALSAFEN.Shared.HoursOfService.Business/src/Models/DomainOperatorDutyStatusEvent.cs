/*
 * Presents the inherited integer EventCode as a typed duty status, so Status and EventCode are two
 * views of one stored value.
 */
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Shared.HoursOfService.Business.Models
{
    internal class DomainOperatorDutyStatusEvent : DomainDriverLogEntry, IOperatorDutyStatusEvent
    {
        public HosOperatorDutyStatus Status
        {
            // The cast does not check the value; a code with no matching enum member reads back as
            // that raw number.
            get => (HosOperatorDutyStatus)EventCode;
            set => EventCode = (int)value;
        }

        public bool AutomaticallyRecorded { get; set; }
    }
}
