namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    /// <summary>
    /// Data object representing a GPS-acquired position and time
    /// </summary>
    public interface ILocation : ILocationBase
    {
        /// <summary>
        /// Accuracy values are nullable and stay null when the source gives none.
        /// </summary>
        double? Accuracy { get; }
        double? VerticalAccuracy { get; }
        MovingState? Moving { get; }
    }
}
