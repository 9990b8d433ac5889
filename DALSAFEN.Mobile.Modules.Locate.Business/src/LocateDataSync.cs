/*
 * Runs one sync pass for the locate module. It always starts the uploads of queued device statuses
 * and location-service statuses. Only when the authorized modules include one with scope name
 * "locate:module" does it also refresh the enrollment pair status. When that module also reports
 * that it should track location, it further uploads health checks, refreshes the security token if
 * needed and asks for a manual location refresh. Every task is started at once, and the returned
 * task completes when all of them have completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Security;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Business
{
    class LocateDataSync : IModuleDataSyncService
    {
        private readonly IDataSyncService<IDeviceStatus> _deviceStatusDataSync;
        private readonly IDataSyncService<ILocationServiceStatus> _locationServiceStatusDataSync;
        private readonly IDataSyncService<IHealthCheck> _healthCheckDataSync;
        private readonly ILocationSourceService _locationSourceService;
        private readonly IEnrollmentPairStatusService _enrollmentPairStatusService;
        private readonly ISecurityTokenRefresher _securityTokenRefresher;
        private readonly ISecurityContextAccessor _securityContextAccessor;

        public LocateDataSync(IDataSyncService<IDeviceStatus> deviceStatusDataSync,
                              IDataSyncService<ILocationServiceStatus> locationServiceStatusDataSync,
                              IDataSyncService<IHealthCheck> healthCheckDataSync,
                              ILocationSourceService locationSourceService,
                              IEnrollmentPairStatusService enrollmentPairStatusService,
                              ISecurityTokenRefresher securityTokenRefresher,
                              ISecurityContextAccessor securityContextAccessor)
        {
            _deviceStatusDataSync = deviceStatusDataSync;
            _locationServiceStatusDataSync = locationServiceStatusDataSync;
            _healthCheckDataSync = healthCheckDataSync;
            _locationSourceService = locationSourceService;
            _enrollmentPairStatusService = enrollmentPairStatusService;
            _securityTokenRefresher = securityTokenRefresher;
            _securityContextAccessor = securityContextAccessor;
        }

        public Task SyncDataAsync()
        {
            Log.Verbose("LocateDataSync - SyncDataAsync()");
            // Calling UploadAsync here starts both uploads before the module check, so they run
            // even when no locate module is authorized.
            var taskList = new List<Task>(new[]
            {
                _deviceStatusDataSync.UploadAsync(),
                _locationServiceStatusDataSync.UploadAsync()
            });

            // A null module list from GetAuthorizedModules also yields a null locateModule, so
            // only the two uploads run; if several modules match, the first one wins.
            IModule locateModule = _securityContextAccessor.GetAuthorizedModules()?.FirstOrDefault(mod => mod.ScopeName == "locate:module");

            if (locateModule != null)
            {
                // if user is enrolled, update events
                taskList.Add(_enrollmentPairStatusService.GetOrRefreshEnrollmentPairStatusAsync());

                // A module that does not implement IShouldTrackLocation skips this block. The
                // WhenAny with a 30-second delay caps how long this sync waits for the manual
                // refresh: the WhenAny task completes when either task does, does not surface the
                // refresh's exception, and leaves the refresh running.
                if (locateModule is Shared.Mobile.Framework.Common.Models.IShouldTrackLocation module && module.ShouldTrackLocation)
                {
                    // If user is enrolled and mobile ack location is enabled:
                    taskList.AddRange(new[]
                    {
                        _healthCheckDataSync.UploadAsync(),
                        _securityTokenRefresher.RefreshTokenIfNeeded(),
                        Task.WhenAny(_locationSourceService.ManualRefresh(), Task.Delay(TimeSpan.FromSeconds(30)))
                    });
                }
            }

            // Because this method is not async, a call above that throws before returning a task
            // throws straight out of SyncDataAsync. A task that faults instead makes the WhenAll
            // task fault once all the others have finished.
            return Task.WhenAll(taskList);
        }
    }
}
