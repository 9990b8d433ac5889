namespace DALSAFEN.Shared.HoursOfService.Common.Enums
{
    /// <summary>
    /// Defines the primary duty statuses for an HOS operator.
    /// </summary>
 public enum HosOperatorDutyStatus
  {
      #region Public Properties

    /// <summary>
    /// Default status meaning no status has been recorded.
    /// </summary>
    None = 0,

    /// <summary>
    /// Driver in an off-duty state which does not count towards any time limitations.
    /// </summary>
    OffDuty = 1,

    /// <summary>
    /// Driver sleeping in the truck cab or in the sleeping compartment.
    /// </summary>
    SleeperBerth = 2,
  
    /// <summary>
    /// Driver is on duty and is operating the vehicle for the motor carrier.
    /// </summary>
    Driving = 3,

    /// <summary>
    /// Driver is on duty and is working for the motor carrier, but is not operating the vehicle.
    /// </summary>
    OnDuty = 4

      #endregion
  }
}
