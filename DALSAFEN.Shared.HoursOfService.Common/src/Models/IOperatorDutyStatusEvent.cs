using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Defines an operator duty status event within HOS.
    /// </summary>
    public interface IOperatorDutyStatusEvent : IStatusEvent
    {
        /// <summary>
        /// Gets or sets the duty status.
        /// </summary>
        HosOperatorDutyStatus Status { get; set; }

        /// <summary>
        /// Gets value indicating whether this record was automatically recorded or not.
        /// </summary>
        bool AutomaticallyRecorded { get; }
    }
}
