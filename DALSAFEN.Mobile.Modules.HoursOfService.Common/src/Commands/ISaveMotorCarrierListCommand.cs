using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Saves the motor carriers of a user.
    /// </summary>
    public interface ISaveMotorCarrierListCommand : ICommand
    {
        IEnumerable<IMotorCarrier> MotorCarriers { get; }
        int UserId { get; }
    }
}
