using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Saves the assets of a motor carrier.
    /// </summary>
    public interface ISaveMotorCarrierVehicleListCommand : ICommand
    {
        int MotorCarrierId { get; }
        IEnumerable<IMotorCarrierAsset> Assets { get; }
    }
}
