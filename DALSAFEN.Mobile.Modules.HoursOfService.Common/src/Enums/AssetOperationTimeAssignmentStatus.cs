namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums
{
    /// <summary>
    /// Whether unassigned operation time of an asset still waits for a driver or was claimed.
    /// </summary>
    public enum AssetOperationTimeAssignmentStatus
    {
        Pending,
        Claimed
    }
}
