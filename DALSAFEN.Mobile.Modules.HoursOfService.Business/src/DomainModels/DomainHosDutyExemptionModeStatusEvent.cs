/*
 * Driver log entry whose duty exemption is read by casting its inherited EventCode to
 * HosDutyExemption.
 */
using Shared = DALSAFEN.Shared.HoursOfService;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels
{
    internal class DomainHosDutyExemptionModeStatusEvent : DomainDriverLogEntry, Shared::Common.Models.IHosExemptionModeStatusEvent
    {
        public Shared::Common.Enums.HosDutyExemption DutyExemption => (Shared::Common.Enums.HosDutyExemption) EventCode;
    }
}
