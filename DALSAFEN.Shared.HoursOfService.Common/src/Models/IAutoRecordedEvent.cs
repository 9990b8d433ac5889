using System;
using DALSAFEN.Shared.HoursOfService.Common.Enums;

namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Defines an event that has been automatically recorded within HOS.
    /// </summary>
    public interface IAutoRecordedEvent : IStatusEvent
    {
        /// <summary>
        /// Gets or sets the asset ID of the equipment readings.
        /// </summary>
        /// <returns>The asset ID.</returns>
        int? AssetId { get; set; }

        /// <summary>
        /// Gets or sets the last known name of the asset.
        /// </summary>
        string AssetName { get; set; }

        /// <summary>
        /// Gets or sets the odometer reading from the etch odometer provided by the engine in miles.
        /// </summary>
        decimal? EngineOdometer { get; set; }

        /// <summary>
        /// Gets or sets the distance in miles recorded by the Telematic Device.
        /// </summary>
        decimal? DerivedOdometer { get; set; }

        /// <summary>
        /// Gets or sets the longitude coordinate of the starting equipment readings.
        /// </summary>
        decimal? Longitude { get; set; }

        /// <summary>
        /// Gets or sets the latitude coordinate of the equipment readings.
        /// </summary>
        decimal? Latitude { get; set; }

        /// <summary>
        /// Gets or sets the datetime when this event ended.
        /// </summary>
        DateTimeOffset EventEndedOn { get; set; }

        /// <summary>
        /// Gets or sets engine odometer reading when the event ended. Only applicable for duty status change type events
        /// </summary>
        decimal? EndingEngineOdometer { get; set; }

        /// <summary>
        /// Gets or sets the derived odometer reading when the event ended. Only applicable for duty status change type events
        /// </summary>
        decimal? EndingDerivedOdometer { get; set; }

        /// <summary>
        /// Gets or sets the description of the ending location
        /// </summary>
        string EndingLocationDescription { get; set; }

        /// <summary>
        /// Gets or sets the ending location description source
        /// </summary>
        HosLocationDescriptionSource? EndingLocationDescriptionSource { get; set; }

        /// <summary>
        /// Gets or sets the description of the starting location
        /// </summary>
        string StartingLocationDescription { get; set; }

        /// <summary>
        /// Gets or sets the starting location description source
        /// </summary>
        HosLocationDescriptionSource? StartingLocationDescriptionSource { get; set; }
    }
}
