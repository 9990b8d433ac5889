namespace DALSAFEN.Shared.HoursOfService.Common.Models
{
    /// <summary>
    /// Base implmentation of the standard landmark.
    /// </summary>
    public class BaseLandmark:ILandmark
    {
        /// <summary>
        /// The name of the landmark.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The landmark latitude.
        /// </summary>
        public double Latitude { get; set; }
        /// <summary>
        /// The landmark longitude.
        /// </summary>
        public double Longitude { get; set; }
        /// <summary>
        /// The radius in feet used.
        /// </summary>
        public int RadiusInFeet { get; set; }
    }
}
