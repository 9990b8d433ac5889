using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Represents a session status event.
    /// </summary>
    public interface ISessionStatusEvent : IStatusEvent
    {
        /// <summary>
        /// Gets or sets the session status.
        /// </summary>
        HosSessionStatus Status { get; set; }
    }
}
