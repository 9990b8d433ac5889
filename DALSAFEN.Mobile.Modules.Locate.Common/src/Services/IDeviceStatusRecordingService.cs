/*
 * Recording service controlled only through paired Start and Stop calls.
 */
namespace DALSAFEN.Mobile.Modules.Locate.Common.Services
{
    public interface IDeviceStatusRecordingService
    {
        void Start();
        void Stop();
    }
}
