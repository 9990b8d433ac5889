namespace DALSAFEN.Shared.HoursOfService.Common.Enums
{
    /// <summary>
    /// Defines the origin of a driver log record.
    /// </summary>
  public enum HosRecordOrigin
  {
      #region Public Properties
    /// <summary>
    /// Undefined or not processed.
    ///</summary>
    None=0,
    /// <summary>
    /// Automatic recorder from telematics data reported by ECM, TCU and GPS.
    /// </summary>
    AutomaticallyRecorded=1,
    /// <summary>
    /// Entered by operator/driver.
    /// </summary>
    EnteredByOperator=2,
    /// <summary>
    /// Recorded as an edit of a referenced AutomaticallyRecorded or EnteredByOperator record.
    /// </summary>
    EditRequested=3,
    /// <summary>
    /// Logs from an unidentified operator in the provided asset/vehicle.
    /// </summary>
    FromUnidentifiedOperator=4
      #endregion
  }
}
