using System;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    /// <summary>
    /// Interface representing key measurements used to track a geographic location.
    /// </summary>
    public interface ILocationBase
    {
        /// <summary>
        /// Only Latitude, Longitude and Timestamp are required; the other values are nullable.
        /// </summary>
        double? Altitude { get; }
        double? Heading { get; }
        double Longitude { get; }
        double Latitude { get; }
        /// <summary>
        /// Timestamp carries its UTC offset.
        /// </summary>
        DateTimeOffset Timestamp { get; }
        double? Speed { get; }
    }
}
