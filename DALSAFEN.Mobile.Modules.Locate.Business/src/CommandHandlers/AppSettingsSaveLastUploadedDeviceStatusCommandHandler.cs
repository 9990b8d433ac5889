using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Business.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Locate.Business.CommandHandlers
{
    internal class AppSettingsSaveLastUploadedDeviceStatusCommandHandler : ILocalCommandHandler<ISaveLastUploadedMovementDeviceStatus>
    {
        public Task HandleAsync(ISaveLastUploadedMovementDeviceStatus command)
        {
            return LastUploadedDeviceStatus.SetValue(command?.DeviceStatus);
        }
    }
}
