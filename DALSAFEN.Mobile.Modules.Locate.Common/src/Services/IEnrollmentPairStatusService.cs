/*
 * Pair status service with a forced refresh, a get-or-refresh that MaxCacheAge governs, a
 * synchronous last-known value and a change event.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Common.Services
{
    public interface IEnrollmentPairStatusService
    {
        TimeSpan MaxCacheAge { get; }
        event Action EnrollmentPairStatusChanged;
        Task<IEnrollmentPairStatus> RefreshEnrollmentPairStatusAsync();
        Task<IEnrollmentPairStatus> GetOrRefreshEnrollmentPairStatusAsync();
        /// <summary>
        /// Returns a nullable value, so callers must handle the case where none is known.
        /// </summary>
        bool? GetLastKnownEnrollmentPairStatus();
    }
}
