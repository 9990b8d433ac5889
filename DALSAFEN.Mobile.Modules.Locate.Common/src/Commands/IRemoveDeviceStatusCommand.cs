/*
 * Command naming a batch of device statuses to remove, passed as one enumerable sequence.
 */
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Commands
{
    public interface IRemoveDeviceStatusCommand : ICommand
    {
        IEnumerable<IDeviceStatus> DeviceStatuses { get; }
    }
}
