namespace DALSAFEN.Shared.HoursOfService.Common.Enums
{
    /// <summary>
    /// Defines the options for logging exemptions.
    /// </summary>
  public enum HosLoggingExemption
  {
    /// <summary>
    /// Keep these values in step with HosDefaultLoggingExemption, since both describe the same
    /// exemption.
    /// </summary>
    None=0,
    AirMile150=1
  }
}
