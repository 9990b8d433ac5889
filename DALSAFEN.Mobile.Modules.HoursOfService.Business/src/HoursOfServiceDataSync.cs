/*
 * Runs one sync pass for the hours-of-service module. It first starts a background purge of old
 * history, which runs at most once per HistoryPurgeInterval. When the authorized modules include
 * the "hos:module" scope, it also starts intermediate event generation in the background and
 * returns one task covering every refresh, upload and download call. The only state kept between
 * passes is the last purge time, which the properties manager stores under
 * LAST_PURGE_TIMESTAMP_KEY. Neither background task is awaited, so its outcome never reaches the
 * caller; PurgeOldData logs its own exceptions instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business
{
    internal class HoursOfServiceDataSync : IModuleDataSyncService
    {
        /// <summary>
        /// Key for the time of the last completed purge; it is internal, so code elsewhere in this
        /// assembly can read or clear it.
        /// </summary>
        internal const string LAST_PURGE_TIMESTAMP_KEY = "DALSAFEN.Mobile.Modules.HoursOfService.Business.HoursOfServiceDataSync.LastPurge";

        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IStateListService _stateListService;
        private readonly IDriversLicenseService _driversLicenseService;
        private readonly IHosRulesService _rulesService;
        private readonly IHosDateContext _hosDateContext;
        private readonly IDriverLogService _driverLogService;
        private readonly IDriverLogEntrySyncService _driverLogEntrySyncService;
        private readonly IDutyExceptionSyncService _dutyExceptionSyncService;
        private readonly IShippingDocumentsService _shippingDocumentsService;
        private readonly IDutyDayService _dutyDayService;
        private readonly IDriverLogEditRequestService _driverLogEditRequestService;
        /// <summary>
        /// Persists nullable timestamps; here it is used only for the last purge time.
        /// </summary>
        private readonly IApplicationPropertiesManager<DateTimeOffset?> _propertiesManager;
        private readonly ILoggingExemptionViolationService _loggingExemptionViolationService;
        private readonly IDriveTimeSyncService _driveTimeSyncService;
        private readonly ILoggingExemptionViolationSyncService _loggingExemptionViolationSyncService;
        private readonly IOperatorEditService _operatorEditService;
        private readonly IVehicleHistoryService _vehicleHistoryService;
        private readonly IInspectionHistoryService _InspectionHistoryService;
        private readonly ILocationDescriptionService _locationDescriptionService;
        private readonly IPendingRequestsContext _pendingRequestsContext;

        /// <summary>
        /// Minimum gap between purges, read on every PurgeOldData call. With the default of 7 days,
        /// a purge saved at noon on day 0 blocks the next one until just after noon on day 7.
        /// </summary>
        public TimeSpan HistoryPurgeInterval { get; set; } = TimeSpan.FromDays(7);

        public HoursOfServiceDataSync(ISecurityContextAccessor securityContextAccessor,
            IStateListService stateListService,
            IHosRulesService rulesService,
            IHosDateContext hosDateContext,
            IDriversLicenseService driversLicenseService,
            IDriverLogService driverLogService,
            IDriverLogEntrySyncService driverLogEntrySyncService,
            IDutyExceptionSyncService dutyExceptionSyncService,
            IShippingDocumentsService shippingDocumentsService,
            IDutyDayService dutyDayService,
            IDriverLogEditRequestService driverLogEditRequestService,
            IApplicationPropertiesManager<DateTimeOffset?> propertiesManager,
            ILoggingExemptionViolationService loggingExemptionViolationService,
            IDriveTimeSyncService driveTimeSyncService,
            ILoggingExemptionViolationSyncService loggingExemptionViolationSyncService,
            IOperatorEditService operatorEditService,
            IVehicleHistoryService vehicleHistoryService,
            IInspectionHistoryService inspectionHistoryService,
            ILocationDescriptionService locationDescriptionService,
            IPendingRequestsContext pendingRequestsContext)
        {
            _securityContextAccessor = securityContextAccessor;
            _stateListService = stateListService;
            _rulesService = rulesService;
            _hosDateContext = hosDateContext;
            _driversLicenseService = driversLicenseService;
            _driverLogService = driverLogService;
            _driverLogEntrySyncService = driverLogEntrySyncService;
            _dutyExceptionSyncService = dutyExceptionSyncService;
            _shippingDocumentsService = shippingDocumentsService;
            _dutyDayService = dutyDayService;
            _driverLogEditRequestService = driverLogEditRequestService;
            _propertiesManager = propertiesManager;
            _loggingExemptionViolationService = loggingExemptionViolationService;
            _driveTimeSyncService = driveTimeSyncService;
            _loggingExemptionViolationSyncService = loggingExemptionViolationSyncService;
            _operatorEditService = operatorEditService;
            _vehicleHistoryService = vehicleHistoryService;
            _InspectionHistoryService = inspectionHistoryService;
            _locationDescriptionService = locationDescriptionService;
            _pendingRequestsContext = pendingRequestsContext;
        }

        public Task SyncDataAsync()
        {
            /* Fire and forget, we don't need to wait for this to finish */
            Task.Factory.StartNew(PurgeOldData);

            // The null-conditional plus "== true" treats a null module list like a list without
            // the scope. Both skip module sync, but the purge above has already started whatever
            // the authorization.
            if (_securityContextAccessor
                    .GetAuthorizedModules()
                    ?.Any(module => module.ScopeName == "hos:module") == true)
            {
                /* Fire and forget, we don't need to wait for this to finish */
                Task.Factory.StartNew(_driverLogService.GenerateIntermediateEventsIfNeeded);

                // Every call below is started before any is awaited, so uploads and downloads of
                // the same data run with no order between them. The returned task completes once
                // all of them finish, and it faults if any of them faults.
                return Task.WhenAll(
                    _stateListService.RefreshStateListCacheIfNeeded(),
                    _driversLicenseService.RefreshDriverLicenseTypesCacheIfNeeded(),
                    _rulesService.RefreshRuleSetIfNeeded(),
                    _hosDateContext.Refresh(),
                    _driverLogEntrySyncService.UploadAsync(),
                    _driverLogEntrySyncService.DownloadAsync(),
                    _dutyExceptionSyncService.UploadAsync(),
                    _dutyExceptionSyncService.DownloadAsync(),
                    _dutyDayService.DownloadAndUpload(),
                    _driverLogEditRequestService.UploadAndDownloadAsync(),
                    _loggingExemptionViolationService.RefreshIfNeededAsync(),
                    _driveTimeSyncService.DownloadAsync(),
                    _driveTimeSyncService.UploadAsync(),
                    _loggingExemptionViolationSyncService.UploadAsync(),
                    _operatorEditService.UploadAsync(),
                    _driverLogService.ClearCoDriverIfShiftHasChanged(),
                    _vehicleHistoryService.UploadAsync(),
                    _pendingRequestsContext.AutoRefreshAsync()
                );
            }
            else
            {
                // Without the scope there is nothing to sync, so the caller gets an
                // already-finished task.
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Purges history across the services when the interval has elapsed, then records the time.
        /// It never throws: any exception is logged and swallowed.
        /// </summary>
        public async Task PurgeOldData()
        {
            try
            {
                DateTimeOffset? lastPurgeTimestamp = _propertiesManager.Load(LAST_PURGE_TIMESTAMP_KEY);
                // A missing timestamp forces a purge. For example, a last purge at 09:00 on day 0
                // plus 7 days gives 09:00 on day 7, so a call at 08:59 on day 7 skips and one at
                // 09:01 purges.
                if (!lastPurgeTimestamp.HasValue || lastPurgeTimestamp.Value.Add(HistoryPurgeInterval) < DateTimeOffset.Now)
                {
                    // All ten purges run concurrently and are awaited together before the
                    // timestamp is written.
                    await Task.WhenAll(
                        _rulesService.PurgeHistory(),
                        _driverLogEntrySyncService.PurgeHistory(),
                        _dutyExceptionSyncService.PurgeHistory(),
                        _dutyDayService.PurgeHistory(),
                        _driverLogEditRequestService.PurgeHistory(),
                        _driveTimeSyncService.PurgeHistory(),
                        _loggingExemptionViolationSyncService.PurgeHistory(),
                        _vehicleHistoryService.PurgeHistory(),
                        _InspectionHistoryService.PurgeHistory(),
                        _locationDescriptionService.PurgeHistory()
                    );
                    // Reached only when every purge succeeded. If any purge throws, control jumps
                    // to the catch, the old timestamp stays in place, and the next call tries
                    // again.
                    await _propertiesManager.SaveAsync(LAST_PURGE_TIMESTAMP_KEY, DateTimeOffset.Now);
                }
                else
                {
                    Log.Verbose("HoursOfServiceDataSync | Purged data recently, skipping purge");
                }
            }
            catch (Exception ex)
            {
                // Swallowing here keeps a purge failure from surfacing as an unobserved fault of
                // the background task.
                Log.Error(ex, "While purging old HOS data");
            }
        }
    }
}
