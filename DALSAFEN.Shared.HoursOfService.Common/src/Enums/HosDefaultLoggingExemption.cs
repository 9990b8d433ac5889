namespace DALSAFEN.Shared.HoursOfService.Common.Enums
{
    /// <summary>
    /// Defines the options for logging exemptions.
    /// </summary>
  public enum HosDefaultLoggingExemption
  {
    /// <summary>
    /// These values mirror HosLoggingExemption one for one so the two enums can be cast between
    /// each other.
    /// </summary>
    None = 0,
    AirMile150 = 1
  }
}
