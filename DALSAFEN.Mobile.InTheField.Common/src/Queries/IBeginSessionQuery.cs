/*
 * Query contract with a get-only device id, mobile group id, operator PIN and a
 * ShouldEndCurrentSession flag.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.InTheField.Common.Queries
{
    public interface IBeginSessionQuery : IQuery
    {
        string DeviceId { get; }
        int MobileGroupId { get; }
        string OperatorPin { get; }
        bool ShouldEndCurrentSession { get; }
    }
}
