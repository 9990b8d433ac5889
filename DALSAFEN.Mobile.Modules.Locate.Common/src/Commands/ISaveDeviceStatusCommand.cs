/*
 * Command carrying one device status record to save, which is also a location.
 */
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Commands
{
    public interface ISaveDeviceStatusCommand : ICommand
    {
        IDeviceStatus DeviceStatus { get; }
    }
}
