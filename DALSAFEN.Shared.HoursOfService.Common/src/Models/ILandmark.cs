namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Common interface for a landmark.
    /// </summary>
    public interface ILandmark
    {
        /// <summary>
        /// The name of the landmark.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// The landmark latitude.
        /// </summary>
        double Latitude { get; }
        /// <summary>
        /// The landmark longitude.
        /// </summary>
        double Longitude { get; }
        /// <summary>
        /// The radius in feet used.
        /// </summary>
        int RadiusInFeet { get; }
    }
}
