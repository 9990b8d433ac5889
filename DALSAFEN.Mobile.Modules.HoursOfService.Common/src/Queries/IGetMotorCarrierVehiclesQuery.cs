/*
 * Query for a motor carrier's vehicles, keyed by its id.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    public interface IGetMotorCarrierVehiclesQuery : IQuery
    {
        int MotorCarrierId { get; }
    }
}
