using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Represents an exemption status event.
    /// </summary>
    public interface IHosExemptionModeStatusEvent : IStatusEvent
    {
        /// <summary>
        /// Gets the selected duty exemption.
        /// </summary>
        HosDutyExemption DutyExemption { get;  }
    }
}
