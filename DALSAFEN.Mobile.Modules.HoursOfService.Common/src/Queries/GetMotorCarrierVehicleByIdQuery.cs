using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    /// <summary>
    /// One vehicle by its asset id.
    /// </summary>
    public class GetMotorCarrierVehicleByIdQuery : IQuery
    {
        public int AssetId { get; set; }
    }
}
