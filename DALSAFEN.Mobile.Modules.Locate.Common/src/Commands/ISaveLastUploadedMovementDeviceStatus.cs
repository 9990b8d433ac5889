/*
 * Command carrying the device status to save as the last uploaded movement status.
 */
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Commands
{
    public interface ISaveLastUploadedMovementDeviceStatus : ICommand
    {
        IDeviceStatus DeviceStatus { get; }
    }
}
