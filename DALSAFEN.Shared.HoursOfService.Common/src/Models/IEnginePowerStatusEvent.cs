using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Defines an event that records a change in the engine power status.
    /// </summary>
    public interface IEnginePowerStatusEvent : IStatusEvent
    {
        /// <summary>
        /// Gets a value indicating whether the ignition was on when this status was recorded.
        /// </summary>
        bool IgnitionOn { get; }
        /// <summary>
        /// Gets or sets which vehicle was in motion with this status.
        /// </summary>
        int AssetId { get; set; }
        /// <summary>
        /// Gets or sets the recorded status.
        /// </summary>
        HosEnginePowerStatus Status { get; set; }
    }
}
