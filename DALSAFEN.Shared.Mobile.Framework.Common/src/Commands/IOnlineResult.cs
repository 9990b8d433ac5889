/*
 * Outcome of an online command: offline, success flag and an untyped result object.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Commands
{
    public interface IOnlineResult
    {
        bool IsOffine { get; }
        bool IsSuccessful { get; }
        object Result { get; }
    }
}
