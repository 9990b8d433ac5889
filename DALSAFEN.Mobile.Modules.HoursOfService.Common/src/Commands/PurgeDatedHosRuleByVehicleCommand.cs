using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands
{
    /// <summary>
    /// Deletes a vehicle's rule sets.
    /// </summary>
    public class PurgeDatedHosRuleByVehicleCommand : ICommand
    {
        public IMotorCarrierVehicle Vehicle { get; set; }

        public PurgeDatedHosRuleByVehicleCommand(IMotorCarrierVehicle vehicle)
        {
            Vehicle = vehicle;
        }
    }
}
