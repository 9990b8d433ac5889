namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    /// <summary>
    /// Values are explicit and not in order, so keep each number fixed when persisted or sent.
    /// </summary>
    public enum MovingState
    {
        StartMoving = 201,
        Moving = 214,
        StopMoving = 222,
        UpdateRequested = 123
    }
}
