namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums
{
    /// <summary>
    /// Where an edit request stands for the driver.
    /// </summary>
    public enum EditRequestStatus
    {
        Pending,
        Approved,
        Rejected
    }
}
