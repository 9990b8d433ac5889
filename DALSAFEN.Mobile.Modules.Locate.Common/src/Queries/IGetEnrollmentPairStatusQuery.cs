/*
 * Query for the enrollment pair status of one device identifier.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Queries
{
    public interface IGetEnrollmentPairStatusQuery : IQuery
    {
        string DeviceId { get; }
    }
}
