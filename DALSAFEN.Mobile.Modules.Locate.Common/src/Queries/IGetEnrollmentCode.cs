/*
 * Query asking for the enrollment code that belongs to a given device identifier.
 */
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Queries
{
    public interface IGetEnrollmentCode : IQuery
    {
        string DeviceId { get; }
    }
}
