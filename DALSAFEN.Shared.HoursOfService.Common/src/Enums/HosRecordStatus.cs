namespace DALSAFEN.Shared.HoursOfService.Common.Enums
{
    /// <summary>
    /// Defines the status of a driver log record.
    /// </summary>
  public enum HosRecordStatus
  {
      #region Public Properties
    /// <summary>
    /// Usable in a summary (base/original value). Active log entries are all available for inspection.
    /// </summary>
    Active = 1,
    /// <summary>
    /// Not usable in a summary, as it has been modified and no longer in use.
    /// </summary>
    Changed = 2,
    /// <summary>
    /// Not usable in a summary, as it has not yet been validated has been requested to be changed.
    /// </summary>
    ChangeRequested = 3,
    /// <summary>
    /// Not usable in a summary, as it has been requested to be changed.
    /// </summary>
    ChangeRejected = 4


      #endregion
  }
}
