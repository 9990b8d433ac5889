/*
 * Query for the motor carrier list, keyed by a user id.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries
{
    public interface IGetMotorCarrierListQuery : IQuery
    {
        int UserId { get; }
    }
}
