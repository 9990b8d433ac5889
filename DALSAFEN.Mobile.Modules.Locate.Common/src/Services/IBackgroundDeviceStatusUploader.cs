/*
 * Starts background uploading of device statuses with a caller-supplied REST request.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Services
{
    public interface IBackgroundDeviceStatusUploader
    {
        void Start(IRestRequest restRequest);
    }
}
