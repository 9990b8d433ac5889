/*
 * Tracks whether this device is paired for Locate enrollment, caching the server's answer locally
 * with a device id and a timestamp. Reads come from a synchronous local query.
 * GetOrRefreshEnrollmentPairStatusAsync goes back to the server when the cached entry is older
 * than MaxCacheAge or belongs to another device id. RefreshEnrollmentPairStatusAsync queries the
 * server, saves the new status and raises EnrollmentPairStatusChanged when the paired value
 * differs from the one stored before. The event's backing delegate is static, so subscribers are
 * shared by every instance.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Business.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Commands;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Queries;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Business.Services
{
    internal class EnrollmentPairStatusService : IEnrollmentPairStatusService
    {
        private readonly IDeviceInfoAccessor _deviceInfoAccessor;
        private readonly IOnlineQueryHandler<IGetEnrollmentPairStatusQuery, bool?> _onlineQueryStatusHandler;
        private readonly ILocalCommandHandler<ISaveEnrollmentPairStatusCommand> _localSaveStatusHandler;
        private readonly ISynchronousQueryHandler<IGetEnrollmentPairStatusQuery, IEnrollmentPairStatus> _localStatusQueryHandler;

        /// <summary>
        /// A cached status older than this, measured from its Timestamp, is refreshed; a status
        /// stamped 25 hours ago is refreshed, one stamped 23 hours ago is reused.
        /// </summary>
        public TimeSpan MaxCacheAge => TimeSpan.FromHours(24);

        /// <summary>
        /// Static, so a change detected by any instance notifies subscribers added through any
        /// other instance.
        /// </summary>
        private static event Action _enrollmentPairStatusChanged;
        public event Action EnrollmentPairStatusChanged
        {
            add => _enrollmentPairStatusChanged += value;
            remove => _enrollmentPairStatusChanged -= value;
        }

        public EnrollmentPairStatusService(IDeviceInfoAccessor deviceInfoAccessor,
            IOnlineQueryHandler<IGetEnrollmentPairStatusQuery, bool?> onlineQueryStatusHandler,
            ILocalCommandHandler<ISaveEnrollmentPairStatusCommand> localSaveStatusHandler,
            ISynchronousQueryHandler<IGetEnrollmentPairStatusQuery, IEnrollmentPairStatus> localStatusQueryHandler)
        {
            _deviceInfoAccessor = deviceInfoAccessor;
            _onlineQueryStatusHandler = onlineQueryStatusHandler;
            _localSaveStatusHandler = localSaveStatusHandler;
            _localStatusQueryHandler = localStatusQueryHandler;
        }

        public bool? GetLastKnownEnrollmentPairStatus()
        {
            // The local handler is given null as its query. A null handler or no stored status
            // yields null, meaning the status is unknown.
            var status = _localStatusQueryHandler?.Handle(null);

            return status?.PairedStatus;
        }

        public async Task<IEnrollmentPairStatus> GetOrRefreshEnrollmentPairStatusAsync()
        {
            var localStatus = _localStatusQueryHandler?.Handle(null);

            // When nothing is stored, the lifted Timestamp comparison is false, but the DeviceId
            // check compares null with the current id, so a refresh still happens unless the
            // device id is also null.
            if (localStatus?.Timestamp < DateTimeOffset.UtcNow.Subtract(MaxCacheAge) ||
                localStatus?.DeviceId != await _deviceInfoAccessor.GetDeviceId())
            {
                // The refresh can return null when the device is offline, so this method can
                // return null even though a stale cached status existed.
                localStatus = await RefreshEnrollmentPairStatusAsync();
            }

            return localStatus;
        }

        public async Task<IEnrollmentPairStatus> RefreshEnrollmentPairStatusAsync()
        {
            string deviceID = await _deviceInfoAccessor.GetDeviceId();
            var onlineResult = await _onlineQueryStatusHandler.HandleAsync(new Query() { DeviceId = deviceID });
            // A null or offline response skips everything below and returns null, leaving the
            // cache and subscribers untouched.
            if (onlineResult != null && !onlineResult.IsOffine)
            {
                if (onlineResult != null && !onlineResult.IsSuccessful)
                {
                    // When the server answers without success, the cached status is returned
                    // instead, with no save and no event.
                    return _localStatusQueryHandler?.Handle(null);
                }

                Log.Info($"Updated Locate enrollment status from server: {onlineResult.Result}");
                var status = new DomainEnrollmentPairStatus() { DeviceId = deviceID, PairedStatus = onlineResult.Result, Timestamp = DateTimeOffset.UtcNow };
                // This is computed before the save, so GetLastKnownEnrollmentPairStatus still
                // returns the old value. For example, a stored false and a server true fire the
                // event. With no subscribers the check is skipped.
                var shouldFireChangeEvent = _enrollmentPairStatusChanged != null && GetLastKnownEnrollmentPairStatus() != onlineResult.Result;
                await _localSaveStatusHandler.HandleAsync(new SaveCommand() { Status = status });
                if (shouldFireChangeEvent)
                {
                    // Raised after the save completes, so handlers that read the last known status
                    // see the new value.
                    _enrollmentPairStatusChanged();
                }

                return status;
            }

            return null;
        }

        #region Nested Types
        private class Query : IGetEnrollmentPairStatusQuery
        {
            public string DeviceId { get; set; }
        }

        private class SaveCommand : ISaveEnrollmentPairStatusCommand
        {
            public IEnrollmentPairStatus Status { get; set; }
        }
        #endregion
    }
}
