namespace DALSAFEN.Shared.HoursOfService.Common.Enums
{
    /// <summary>
    /// Defines the location description source.
    /// </summary>
  public enum HosLocationDescriptionSource
  {
    /// <summary>
    /// Description generated from nearest landmark, within a specified mile radius. If no landmark is found, description is generated from latitude and longitude.
    /// </summary>
    GenerateFromLatLon = 0,
    /// <summary>
    /// Description entered by operator.
    /// </summary>
    UserEntered = 1
  }
}
