/*
 * Query keyed by both a device identifier and a push token.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Queries
{
    public interface IGetPushTokenEnrollmentQuery : IQuery
    {
        string DeviceId { get; }
        string PushToken { get; }
    }
}
