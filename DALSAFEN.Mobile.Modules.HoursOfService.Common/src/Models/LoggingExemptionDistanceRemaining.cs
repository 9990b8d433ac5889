namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// How far the driver may still go from the work location under a logging exemption.
    /// </summary>
    public class LoggingExemptionDistanceRemaining
    {
        public double DistanceRemaining { get; set; }
        public double MaxDistance { get; set; }
    }
}
