namespace DALSAFEN.Shared.HoursOfService.Common.Enums
{
    /// <summary>
    /// Defines the claim state for an HOS rule exemption shift setting.
    /// </summary>
  public enum HosDutyExemption
  {
    /// <summary>
    /// Indicates an exemption was or will be reverted or not applicable.
    /// </summary>
    Cleared=0,
    /// <summary>
    /// Personal conveyance is defined as a driving duty status when operating a commercial motor vehicle for personal use.
    /// </summary>
    PersonalConveyance = 1,
    /// <summary>
    /// A yard move is defined as a driving duty status of a commercial motor vehicle within a facility for the purpose of loading or unloading.
    /// It shall be allowed to operate a commercial motor vehicle up to a maximum distance of 50 miles.
    /// Driving time for yard move shall be allowed for commercial motor vehicle operators until the 14-hour driving limit is reached.
    /// Yard moves: operators who conduct yard moves as defined.
    /// </summary>
    YardMove = 2
  }
}
