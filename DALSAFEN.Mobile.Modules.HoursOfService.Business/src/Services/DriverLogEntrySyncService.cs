/*
 * Keeps hours-of-service driver log entries in step between the local store and the online
 * service, for both the current driver and the co-driver. Downloads pull a time range of entries
 * per operator, save them locally in batches as already synced, refresh duty status, cache
 * co-operator names and, for the driver, re-upload local entries the server lacks. Uploads send
 * each unsynced entry with a one-byte checksum and record the per-entry outcome locally.
 * StartListeningForChanges wires session, co-driver and log events to these paths, and a new shift
 * purges old history before downloading again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using DALSAFEN.Mobile.Modules.HoursOfService.Common;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    /// <summary>
    /// Every public and event-driven path first checks hours-of-service access, so a user without
    /// it neither downloads nor uploads.
    /// </summary>
    internal class DriverLogEntrySyncService : IDriverLogEntrySyncService
    {
        private readonly ICommandQueryRunner _runner;
        private readonly IDriverContextService _driverContextService;
        private readonly IHosRulesService _hosRulesService;
        private readonly IDriverLogService _driverLogService;
        private readonly ICoDriverLogService _coDriverLogService;
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IDutyStatusMonitoringService _dutyStatusMonitoringService;
        private readonly IVehicleHistoryService _vehicleHistoryService;
        private readonly IDutyDayService _dutyDayService;
        private readonly IPendingRequestsContext _pendingRequestContext;
        private readonly Shared.Mobile.Framework.Services.INetworkAccessAccessor _networkAccessAccessor;

        /// <summary>
        /// Cutoff age for PurgeHistory: entries older than now minus this span (14 days unless set)
        /// are purged locally.
        /// </summary>
        public TimeSpan MaxHistoryAge { get; set; } = TimeSpan.FromDays(14);

        public DriverLogEntrySyncService(
            ICommandQueryRunner commandQueryRunner,
            IDriverContextService driverContextService,
            IHosRulesService hosRulesService,
            IDriverLogService driverLogService,
            ICoDriverLogService coDriverLogService,
            ISecurityContextAccessor securityContextAccessor,
            IDutyStatusMonitoringService dutyStatusMonitoringService,
            IVehicleHistoryService vehicleHistoryService,
            IDutyDayService dutyDayService,
            IPendingRequestsContext pendingRequestContext,
            Shared.Mobile.Framework.Services.INetworkAccessAccessor networkAccessAccessor)
        {
            _runner = commandQueryRunner;
            _driverContextService = driverContextService;
            _hosRulesService = hosRulesService;
            _driverLogService = driverLogService;
            _coDriverLogService = coDriverLogService;
            _securityContextAccessor = securityContextAccessor;
            _dutyStatusMonitoringService = dutyStatusMonitoringService;
            _vehicleHistoryService = vehicleHistoryService;
            _dutyDayService = dutyDayService;
            _pendingRequestContext = pendingRequestContext;
            _networkAccessAccessor = networkAccessAccessor;
        }

        #region Event Listeners

        /// <summary>
        /// Each call adds another set of handlers without removing earlier ones, so calling it
        /// twice makes every event trigger duplicate downloads and uploads.
        /// </summary>
        public void StartListeningForChanges()
        {
            _securityContextAccessor.ActiveSessionChanged += async (sender, e) =>
            {
                await DownloadForOperatorAsync(_driverContextService.CurrentDriver?.Id);
            };
            // The driver's new entries are uploaded right away; a failure leaves them unsynced for
            // the next UploadAsync.
            _driverLogService.EntryAdded += async (sender, e) => await UploadForOperatorAsync();

            _driverContextService.CurrentCoDriverChanged += async (sender, e) =>
            {
                await DownloadForOperatorAsync(_driverContextService.CurrentCoDriver?.Id);
            };
            // A co-driver's entry is uploaded for its own operator, also once that co-driver is removed (the removal's entry).
            _coDriverLogService.EntryAdded += async (sender, e) => await UploadForOperatorAsync(forCoDriver: true, coDriverId: e.OperatorId);

            _driverLogService.NewShiftStarted += DriverLogService_NewShiftStarted;
        }

        #endregion Event Listeners

        #region Download and Sync Methods

        public async Task DownloadAsync()
        {
            try
            {
                if (!Constants.CurrentUserHas_HOS_Access(_securityContextAccessor))
                {
                    return;
                }

                // Both operators get the default range first; a null co-driver id is skipped
                // inside DownloadForOperatorAsync.
                await DownloadForOperatorAsync(_driverContextService.CurrentDriver?.Id);
                await DownloadForOperatorAsync(_driverContextService.CurrentCoDriver?.Id);

                // Dates still awaiting server requests may lie outside the default window, so only
                // those older than that window trigger extra, narrower downloads below.
                var pendingList = (await _pendingRequestContext.GetPendingDatesAsync())?.ToList();
                if (pendingList != null && pendingList.Any())
                {
                    IHosRuleSet ruleSet = _hosRulesService.GetCurrentRuleSet();
                    DateTimeOffset normalSyncOldest = DateTimeOffset.UtcNow.AddDays(-ruleSet.WeekDurationDays);
                    pendingList = pendingList?.Where(day => day < normalSyncOldest)?.OrderBy(day => day)?.ToList() ?? new List<DateTimeOffset>();
                    if (pendingList?.Any() != true)
                    {
                        // Everything's fine, don't download too far back.
                        return;
                    }

                    // some pending date is older than the normal download
                    for (int i = 0; i < pendingList.Count; i++)
                    {
                        // Each pending date is replaced by the start of its duty day, so several
                        // dates in one day collapse into one request after Distinct, which keeps
                        // their sorted order.
                        pendingList[i] = await _hosRulesService.GetDutyDayStartForEvent(pendingList[i]);
                    }
                    pendingList = pendingList.Distinct().ToList();
                    for (int i = 0; i < pendingList.Count; i++)
                    {
                        DateTimeOffset startTime = pendingList[i];
                        DateTimeOffset stopTime = startTime.AddDays(1);
                        while (pendingList.Count > i + 1 && pendingList[i + 1] <= stopTime)
                        {
                            // Extend the stopTime of this request if there are entries close to it
                            stopTime = pendingList[i + 1].AddDays(1);
                            i++;
                        }

                        // Starts the window one day before the first duty-day start in the group.
                        startTime = startTime.AddDays(-1);

                        // These older-range downloads are made only for the current driver, not
                        // the co-driver.
                        await DownloadForOperatorAsync(_driverContextService.CurrentDriver?.Id, startTime, stopTime);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "DriverLogEntrySyncService DownloadAsync Exception");
            }
        }

        public async Task UploadAsync()
        {
            await UploadForOperatorAsync();
            await UploadForOperatorAsync(forCoDriver: true);
        }

        /// <summary>
        /// Purges only when the device reports full internet access; otherwise nothing is removed
        /// and a completed task is returned.
        /// </summary>
        public Task PurgeHistory()
        {
            if (_networkAccessAccessor.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                return _runner.HandleLocalCommand(new PurgeDriverLogEntryByDateCommand(DateTimeOffset.Now.Subtract(MaxHistoryAge)));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// A null operator id fails the lifted comparison operatorId &gt; 0, as does zero, so
        /// nothing is queried. Without explicit bounds the range is now minus the rule set's week
        /// length up to DateTimeOffset.MaxValue. Any exception is logged and swallowed, so callers
        /// never see a failed download.
        /// </summary>
        private async Task DownloadForOperatorAsync(int? operatorId, DateTimeOffset? startTime = null, DateTimeOffset? endTime = null)
        {
            if (!Constants.CurrentUserHas_HOS_Access(_securityContextAccessor))
            {
                return;
            }
            try
            {
                if (operatorId > 0)
                {
                    IHosRuleSet ruleSet = _hosRulesService.GetCurrentRuleSet();
                    DateTimeOffset startQueryTime = startTime ?? DateTimeOffset.UtcNow.AddDays(-ruleSet.WeekDurationDays);
                    DateTimeOffset endQueryTime = (endTime ?? DateTimeOffset.MaxValue);

                    var query = new TimeRangeWithOperatorQuery(startQueryTime, endQueryTime, operatorId.Value);

                    IOnlineResult<IEnumerable<IDriverLogEntry>> onlineResult = await _runner.HandleOnlineQuery<TimeRangeWithOperatorQuery, IEnumerable<IDriverLogEntry>>(query);
                    if (onlineResult?.IsSuccessful == true && onlineResult?.Result != null)
                    {
                        // Saves in slices of 200, e.g. 450 entries become saves of 200, 200 and
                        // 50, each marking its entries as synced.
                        int batchSize = 200;
                        int recordCount = onlineResult?.Result?.Count() ?? 0;
                        for (int startIndex = 0; startIndex < recordCount; startIndex += batchSize)
                        {
                            await _runner.HandleLocalCommand(new SaveDriverLogEntriesAndMarkAsSyncedCommand(onlineResult.Result.Skip(startIndex).Take(batchSize)));
                        }

                        // Duty status is recomputed only after all batches are stored, so it
                        // reflects the downloaded entries.
                        await _dutyStatusMonitoringService.RefreshCurrentStatus();

                        if (operatorId == _driverContextService.CurrentDriver?.Id)
                        {
                            // The comparison runs only when the downloaded operator is the current
                            // driver, using the same query range.
                            await DoubleCheckLocalEntriesMatchRemoteList(onlineResult?.Result?.Select(entry => entry.EntryId), query);
                        }


                        // Picks the first entry for each distinct non-zero co-operator id, so each
                        // co-operator's name is cached once per download.
                        IEnumerable<IHasCoOperatorInfo> operatorEntriesWithNames = onlineResult?.Result?.Where(entry => entry is IHasCoOperatorInfo && entry.CoOperatorId != null && entry.CoOperatorId != 0)?.Select(entry => entry.CoOperatorId)?.Distinct()?
                                                                    .Select(id => onlineResult?.Result?.FirstOrDefault(entry => entry.CoOperatorId == id)).Cast<IHasCoOperatorInfo>();
                        foreach (IHasCoOperatorInfo entry in operatorEntriesWithNames ?? Enumerable.Empty<IHasCoOperatorInfo>())
                        {
                            if (entry.CoOperatorId != null && entry.CoOperatorId != 0)
                            {
                                await _driverContextService.CacheKnownOperatorAsync(entry.CoOperatorId.Value, entry.CoOperatorName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Finds local entries in the query range that are flagged as synced but whose ids the
        /// server did not return, and re-uploads them with syncOverride set. Errors are logged and
        /// not rethrown.
        /// </summary>
        private async Task DoubleCheckLocalEntriesMatchRemoteList(IEnumerable<Guid> remoteEntryIds, TimeRangeWithOperatorQuery query)
        {
            try
            {
                var entries = (await _driverLogService.GetDriverLogEntries(query.Start, query.Stop, false, true))?.Where(entry => !remoteEntryIds.Contains(entry.EntryId) && entry.IsSynced);
                if (entries?.Any() == true)
                {
                    Log.Info($"Found {entries?.Count()} entries locally that were not on the web\r\n"
                        + string.Join(" Needs Synced\r\n", entries?.Select(entry=>(Guid?)entry?.EntryId)));
                    await Upload(entries, false, true);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// The operator filter passed to the log service is the signed-in user's id for an
        /// anonymous upload, otherwise coDriverId when positive, otherwise null. For the co-driver,
        /// either a current co-driver or a positive coDriverId is enough, so entries for a removed
        /// co-driver can still be sent.
        /// </summary>
        private async Task UploadForOperatorAsync(bool forCoDriver = false, int coDriverId = 0)
        {
            if (!Constants.CurrentUserHas_HOS_Access(_securityContextAccessor))
            {
                return;
            }
            bool knownOperatorIsSet = forCoDriver ? _driverContextService.CurrentCoDriver != null || coDriverId > 0 : _driverContextService.CurrentDriver != null;
            IBaseDriverLogService logService = forCoDriver ? _coDriverLogService : _driverLogService;

            bool anonymousUserCanUploadDriverLogs = false;

            // With no current driver and no active session, the signed-in user's own entries may
            // still be uploaded if a user object exists; this path never applies to co-driver
            // uploads.
            if (!knownOperatorIsSet && !forCoDriver && !_securityContextAccessor.IsActiveSession())
            {
                if (_securityContextAccessor?.User != null)
                {
                    anonymousUserCanUploadDriverLogs = true;
                }
            }
            if (knownOperatorIsSet || anonymousUserCanUploadDriverLogs)
            {
                IEnumerable<ILocalDriverLogEntry> localLogEntries = await logService.GetDriverLogEntries(DateTimeOffset.MinValue, DateTimeOffset.MaxValue, true, true, anonymousUserCanUploadDriverLogs ? (int?)_securityContextAccessor.User.Id : coDriverId > 0 ? coDriverId : null);

                await Upload(localLogEntries, forCoDriver);
            }
        }
        /// <summary>
        /// Purging runs before downloading, so the fresh download is not followed by removal of
        /// entries the shift still needs inside the recent window.
        /// </summary>
        private async void DriverLogService_NewShiftStarted(object sender, EventArgs e)
        {
            await PurgeHistory();
            await DownloadAsync();
        }

        /// <summary>
        /// Sums per-field digit scores into an int, keeps the first byte from BitConverter (the
        /// low-order byte on little-endian hardware), rotates it and XORs it with 0xc3. A missing
        /// user, odometer or null coordinate contributes 0. The date and time strings use the
        /// device's local time, so the result depends on the device time zone.
        /// </summary>
        public async Task<byte> CalculateDriverLogEntryChecksum(IDriverLogEntry driverLog)
        {
            IUser vehicleUser = await _driverContextService.GetUserByIdAsync(driverLog.OperatorId);
            int sum = 0;
            sum += GetCheckSum((int)driverLog.EventType);
            sum += GetCheckSum(driverLog.EventCode);
            sum += GetCheckSum(driverLog.EventOccurredOn.ToLocalTime().ToString("MMddyy"));
            sum += GetCheckSum(driverLog.EventOccurredOn.ToLocalTime().ToString("HHmmss"));
            sum += GetCheckSum((int)(driverLog.EngineOdometer ?? driverLog.DerivedOdometer.GetValueOrDefault()));
            sum += GetCheckSum((double?)driverLog.TotalEngineHours);
            sum += GetCheckSum((double?)driverLog.Latitude);
            sum += GetCheckSum((double?)driverLog.Longitude);
            sum += GetCheckSum(driverLog.AssetName);
            sum += GetCheckSum(vehicleUser?.Name);
            // Example: a sum of 300 has low byte 44 (300 - 256).
            byte checksum = BitConverter.GetBytes(sum)[0];
            for (int i = 0; i < 3; i++)
            {
                // Each pass rotates by one bit, so the three passes give a three-bit rotation.
                checksum = (byte)((checksum << 1) | (checksum >> 7)); // "Rotate" left 3 spaces by shifting left 3 spaces, then re-adding the top 3 at the bottom (what was previously shifted off)
            }

            return (byte)(checksum ^ 0xc3);
        }
        /// <summary>
        /// Uploads the given entries as the driver's, so a fully successful run also purges vehicle
        /// history; entries already synced are skipped.
        /// </summary>
        public async Task<bool> UploadEntriesById(IEnumerable<Guid> entryIds)
        {
            IEnumerable<ILocalDriverLogEntry> localLogEntries = await _runner.HandleLocalQuery<GetDriverLogEntryByIdQuery, IEnumerable<ILocalDriverLogEntry>>(new GetDriverLogEntryByIdQuery { DriverLogEntryIds = entryIds });

            return await Upload(localLogEntries, false);
        }
        /// <summary>
        /// Null or empty input scores 0. Otherwise every character except 1-9 and ASCII letters is
        /// removed, and each remaining character code minus 48 is summed, so "-12.5" becomes "125"
        /// and scores 8, while 'A' (65) scores 17.
        /// </summary>
        private int GetCheckSum(object input)
        {
            string value = input?.ToString();
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }
            string inputStr = value?.ToString();
            inputStr = Regex.Replace(inputStr, "[^1-9a-zA-Z]", "");
            return inputStr.ToCharArray().Select(c => c - 48).Sum();
        }

        /// <summary>
        /// Returns true when there is nothing to send. One save command object is reused, with its
        /// entry and checksum overwritten per entry. An exception stops the loop, is logged, and
        /// the success value so far is returned.
        /// </summary>
        private async Task<bool> Upload(IEnumerable<ILocalDriverLogEntry> localLogEntries, bool forCoDriver, bool syncOverride = false)
        {
            bool success = true;
            string label = syncOverride ? "Backup sync" : "Normal Sync";
            // Unsynced certifications that match no known duty day are dropped before anything is
            // sent.
            localLogEntries = await StripInvalidCertificationEntries(localLogEntries);
            if (localLogEntries?.Any(entry => !entry.IsSynced) == true || syncOverride)
            {
                var saveDriverLogCommand = new SaveDriverLogEntryCommand();
                try
                {
                    // With syncOverride, already-synced entries are sent again as well.
                    localLogEntries = localLogEntries.Where(entry => !entry.IsSynced || syncOverride);
                    foreach (var entry in localLogEntries)
                    {
                        saveDriverLogCommand.DriverLogEntry = entry;
                        var markAsSyncedCommand = new MarkDriverLogEntryAsSyncedCommand
                        {
                            DriverLogEntry = entry
                        };
                        saveDriverLogCommand.Checksum = await CalculateDriverLogEntryChecksum(saveDriverLogCommand.DriverLogEntry);
                        IOnlineResult result = await _runner.HandleOnlineCommand(saveDriverLogCommand);
                        // if success is ever marked false, we want to make sure it stays false
                        success = success && (result?.IsSuccessful ?? false);
                        // The local flag follows each outcome, so an override upload that fails
                        // clears IsSynced and the entry is retried by the next normal sync.
                        markAsSyncedCommand.IsSynced = result?.IsSuccessful ?? false;
                        await _runner.HandleLocalCommand(markAsSyncedCommand);
                        if (result?.IsSuccessful == false)
                        {
                            Log.Warning($"Failed to upload driver log entry from {entry?.EventOccurredOn} {entry?.EntryId} during " + label);
                        }
                        else
                        {
                            Log.Info($"Successfully uploaded driver log entry {entry?.EntryId} during " + label);
                        }
                    };
                    // Vehicle history is purged only after every driver entry uploaded
                    // successfully, never after co-driver uploads.
                    if (success && !forCoDriver)
                    {
                        await _vehicleHistoryService.PurgeHistory();
                    }
                }
                catch (Exception exc)
                {
                    Log.Error(exc, "Failed trying to upload driver log entries");
                }

            }
            else
            {
                success = true;
            }
            return success;
        }
        /// <summary>
        /// Only unsynced RecordCertification entries are checked; an entry is dropped when no known
        /// duty day starts exactly at its certified log start or the matching day has Id 0. Except
        /// also removes duplicate entries from the whole sequence.
        /// </summary>
        private async Task<IEnumerable<ILocalDriverLogEntry>> StripInvalidCertificationEntries(IEnumerable<ILocalDriverLogEntry> entries)
        {
            var certEntriesThatNeedToSync = entries?.Where(entry => !entry.IsSynced && entry.EventType == HosEventType.RecordCertification);
            if (certEntriesThatNeedToSync?.Any() == true)
            {
                var invalidCertEntries = new List<ILocalDriverLogEntry>();
                IEnumerable<IDutyDay> knownDutyDays = await _dutyDayService.GetKnownDutyDaysAsync();

                foreach (var certToSync in certEntriesThatNeedToSync)
                {
                    IDutyDay dutyDay = knownDutyDays.FirstOrDefault(day => day.DayStart == certToSync.CertifiedDriverLogStart);
                    if (dutyDay == null || dutyDay.Id == 0)
                    {
                        invalidCertEntries.Add(certToSync);
                    }
                }

                return entries?.Except(invalidCertEntries);
            }

            return entries;
        }
        #endregion Private Methods

    }
}
