namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums
{
    /// <summary>
    /// What an asset was doing during a recorded operation time.
    /// </summary>
    public enum AssetOperationType
    {
        Driving
    }
}
