/*
 * Holds a service object after Init and switches it between background and foreground modes.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Services.Background
{
    public interface IBackgroundServiceHolder
    {
        void Init(object service);

        void EnterBackgroundMode();

        void EnterForegroundMode();
    }
}
