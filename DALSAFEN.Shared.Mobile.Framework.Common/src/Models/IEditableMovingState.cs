/*
 * Exposes a nullable MovingState that callers can read and also assign.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    public interface IEditableMovingState
    {
        MovingState? Moving { get; set; }
    }
}
