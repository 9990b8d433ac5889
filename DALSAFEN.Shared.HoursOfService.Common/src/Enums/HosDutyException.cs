namespace DALSAFEN.Shared.HoursOfService.Common.Enums
{
    /// <summary>
    /// Defines the mode for operator HOS relief due to adverse or shortened conditions.
    /// </summary>
  public enum HosDutyException
  {
    /// <summary>
    /// No duty exception applies.
    /// </summary>
    None = 0,
    /// <summary>
    /// An adverse driving condition, that may cause a change in the plans of an operator, has occurred.
    /// In this event, the operator shall be able to extend the allowable drive time as per specified legal deviations.
    /// </summary>
    AdverseDrivingConditions = 1,
    /// <summary>
    /// A short haul driver may also qualify for a 2-hour extension once each week by choosing the 16 consecutive hour workday.
    /// </summary>
    SixteenHourShortHaul = 2,
    /// <summary>
    /// An operator is operating over-dimension load typically for excess height/wide loads.
    /// </summary>
    OversizeLoad = 3,
    /// <summary>
    /// An operator is operating within a 150 air-mile radius of the normal work reporting location and return location.
    /// </summary>
    Local_150_AirMile_Exemption_Reference = 4
  }
}
