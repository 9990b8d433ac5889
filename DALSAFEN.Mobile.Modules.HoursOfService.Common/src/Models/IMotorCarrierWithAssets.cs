/*
 * A motor carrier together with its vehicles, each carrying its own rule set.
 */
using System.Collections.Generic;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IMotorCarrierWithAssets : IMotorCarrier
    {
        IEnumerable<IMotorCarrierVehicleWithRules> Assets { get; }
    }
}
