/*
 * Runs at logout to give the driver log a short chance to record the logout event before pending
 * driver log entries are uploaded. It returns at once when the driver and co-driver are only
 * switching seats. Otherwise it subscribes to the log service's EntryAdded event and checks
 * entries from one minute before to one minute after now for a logout. If none is found, it waits
 * until a logout entry is added or RecordingTimeout elapses. In every one of these outcomes it
 * then calls UploadAsync.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    class AfterLogoutBeforeSessionEnd_Upload: IAfterLogoutBeforeSessionEnd, IRegisterInCollection
    {
        private readonly IDriverLogEntrySyncService _driverLogEntrySyncService;
        private readonly IDriverLogService _driverLogService;
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IDriverContextService _driverContextService;
        /// <summary>
        /// Upper bound on the wait, five seconds by default; reaching it only logs a warning, and
        /// the upload still runs.
        /// </summary>
        public System.TimeSpan RecordingTimeout { get; set; } = System.TimeSpan.FromSeconds(5);

        public AfterLogoutBeforeSessionEnd_Upload(
            IDriverLogEntrySyncService driverLogEntrySyncService,
            IDriverLogService driverLogService,
            ISecurityContextAccessor securityContextAccessor,
            IDriverContextService driverContextService)
        {
            _driverLogEntrySyncService = driverLogEntrySyncService;
            _driverLogService = driverLogService;
            _securityContextAccessor = securityContextAccessor;
            _driverContextService = driverContextService;
        }

        public async Task OnLogoutAsync()
        {
            // A seat switch returns before subscribing, so neither the wait nor the upload
            // happens.
            if (_driverContextService.IsSwitchingDriverAndCoDriver)
            {
                Log.Verbose("IS-34336 AfterLogoutBeforeSessionEnd_Upload - Skipping as operators are just switching seats, not full logout");
                return;
            }

            var waitForLogoutEntry = new TaskCompletionSource<bool>();
            void onEntryAddedToSyncQueue(object sender, IDriverLogEntry e)
            {
                if (IsLogout(e))
                {
                    // Unsubscribing on the first logout entry keeps SetResult to one call, since a
                    // second SetResult on the same source would throw.
                    _driverLogService.EntryAdded -= onEntryAddedToSyncQueue;
                    waitForLogoutEntry.SetResult(true);
                }
            }

            var userId = _securityContextAccessor?.User?.Id ?? 0;

            // Subscribing before the query means a logout entry added while the query is still
            // running is caught by the handler instead of slipping between the two checks.
            _driverLogService.EntryAdded += onEntryAddedToSyncQueue;

            IEnumerable<ILocalDriverLogEntry> existingLogEntries =
                await _driverLogService.GetDriverLogEntries(
                    System.DateTimeOffset.Now.AddMinutes(-1),
                    System.DateTimeOffset.Now.AddMinutes(1),
                    false, false, userId);
            // A null result is handled like a result with no logout entry, so the method waits.
            if (existingLogEntries == null || !existingLogEntries.Any(e => IsLogout(e)))
            {
                if (await Task.WhenAny(waitForLogoutEntry.Task, Task.Delay(RecordingTimeout)) != waitForLogoutEntry.Task)
                {
                    Log.Warning(
                        $"While logging out operator [{userId}] was waiting for logout to be recorded " +
                        $"in driver log, but timed out while waiting. Waited {RecordingTimeout}");
                }
                else
                {
                    Log.Verbose(
                        $"While logging out operator [{userId}] was waiting for logout to be recorded " +
                        $"in driver log, and saw it recorded.");
                }
            }
            else
            {
                Log.Verbose($"While logging out operator [{userId}] saw logout was recorded to driver log");
            }

            Log.Info($"While logging out operator [{userId}] attempting to upload driver log entries first");
            await _driverLogEntrySyncService.UploadAsync();
        }

        /// <summary>
        /// An entry counts as a logout when its event type is SessionStatusChange and its event
        /// code is 2. The same test serves the event handler and the queried entries.
        /// </summary>
        private bool IsLogout(IDriverLogEntry e)
        {
            return e.EventType == HosEventType.SessionStatusChange &&
                e.EventCode == 2;
        }
    }
}
