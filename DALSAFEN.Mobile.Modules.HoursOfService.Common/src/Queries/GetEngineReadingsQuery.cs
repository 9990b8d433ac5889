using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// The engine power events recorded for a vehicle.
    /// </summary>
    public class GetEngineReadingsQuery : IQuery
    {
        public IMotorCarrierVehicle Vehicle { get; set; }
    }
}
