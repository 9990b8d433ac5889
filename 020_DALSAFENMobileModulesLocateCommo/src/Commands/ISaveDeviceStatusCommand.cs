using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Time;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Commands
{
    public interface ISaveDeviceStatusCommand : ICommand
    {
        /// <summary>
        /// Carries one status to be stored.
        /// </summary>
        IDeviceStatus DeviceStatus { get; }
    }
}
