namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    /// <summary>
    /// Values are explicit and not in order, so keep each number fixed when persisted or sent.
    /// The states inferred from positions share the numbers of the movement events they report:
    /// Stopped (and Stationary) is StopMoving, TransitioningToMoving is StartMoving. Unknown,
    /// Uncertain and ACQUIRING all mean no movement state is known yet.
    /// </summary>
    public enum MovingState
    {
        Unknown = 0,
        Uncertain = Unknown,
        ACQUIRING = Unknown,
        StartMoving = 201,
        TransitioningToMoving = StartMoving,
        Moving = 214,
        StopMoving = 222,
        Stopped = StopMoving,
        Stationary = StopMoving,
        UpdateRequested = 123
    }
}
