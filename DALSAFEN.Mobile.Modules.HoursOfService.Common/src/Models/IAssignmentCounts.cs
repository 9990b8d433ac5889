namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    /// <summary>
    /// Counts of what waits for the driver.
    /// </summary>
    public interface IAssignmentCounts
    {
        int UncertifiedLogsCount { get; }
        int EditRequestCount { get; }
        int DriveTimeAssignmentsCount { get; }
        int UnassignedDriveTimeCount { get; }
    }
}
