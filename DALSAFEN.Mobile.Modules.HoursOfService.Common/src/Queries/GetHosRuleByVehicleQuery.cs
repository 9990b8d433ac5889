using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// The rule set of a vehicle.
    /// </summary>
    public class GetHosRuleByVehicleQuery : IQuery
    {
        public IMotorCarrierVehicle Vehicle { get; set; }
    }
}
