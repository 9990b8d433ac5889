/*
 * Keeps the current driver's duty days in a local store in step with the server. It downloads a
 * window of days, from MaxHistoryAge in the past to DownloadHistoryAge ahead, and saves them
 * locally. It uploads changed local days that already have a server Id, and purges local days
 * older than MaxHistoryAge. Downloads and purges are each limited to once per DownloadInterval by
 * timestamps kept on the instance, and a driver change clears the download timestamp so a download
 * can run at once. Lookups and shipping document reads use only the local store, while FMCSA
 * submissions go online with the current vehicle's last location and engine readings attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Services;

using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;

using DALSAFEN.Shared.Mobile.Framework.Extensions;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Queries;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class DutyDayService : IDutyDayService, IDataSyncService<IDutyDay>, IPurgeHistoryService
    {
        private readonly IDriverContextService _driverContextService;
        private readonly ICommandQueryRunner _commandQueryRunner;
        private readonly IVehicleContextService _vehicleContextService;
        private readonly IVehicleGatewayDataService _vehicleGatewayDataService;
        private readonly IAppInfoService _appInfoService;
        /// <summary>
        /// Can be set directly or through SetDriverLogEntrySyncService; while it is null, downloads
        /// run without uploading driver log entries first.
        /// </summary>
        public IDriverLogEntrySyncService DriverLogEntrySyncService { get; set; }

        /// <summary>
        /// With these defaults a download asks for days from 183 days ago to 9 days ahead, and a
        /// purge removes days older than 183 days.
        /// </summary>
        public TimeSpan MaxHistoryAge { get; set; } = TimeSpan.FromDays(183);
        public TimeSpan DownloadHistoryAge { get; set; } = TimeSpan.FromDays(9);
        /// <summary>
        /// Also limits PurgeHistory, so purges share this five minute spacing.
        /// </summary>
        public TimeSpan DownloadInterval { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>
        /// MinValue makes the first interval check pass, because MinValue plus the interval is
        /// still earlier than now.
        /// </summary>
        private DateTimeOffset _lastDownload = DateTimeOffset.MinValue;
        private DateTimeOffset _lastPurge = DateTimeOffset.MinValue;

        public DutyDayService(IDriverContextService driverContextService, ICommandQueryRunner commandQueryRunner,
            IVehicleContextService vehicleContextService, IVehicleGatewayDataService vehicleGatewayDataService, IAppInfoService appInfoService)
        {
            _driverContextService = driverContextService;
            _commandQueryRunner = commandQueryRunner;
            _vehicleContextService = vehicleContextService;
            _vehicleGatewayDataService = vehicleGatewayDataService;
            _appInfoService = appInfoService;

            _driverContextService.CurrentDriverChanged += async (sender, e) =>
            {
                // Force the next download to occur, not just when the interval is exceeded
                _lastDownload = DateTimeOffset.MinValue;
                // Because _lastDownload was just cleared, only the check for a current driver can
                // stop this download.
                await DownloadAsync();
            };
        }

        public void SetDriverLogEntrySyncService(IDriverLogEntrySyncService driverLogEntrySyncService)
        {
            DriverLogEntrySyncService = driverLogEntrySyncService;
        }

        public Task DownloadAsync() => DownloadIfNeededAsync(false);

        public async Task DownloadIfNeededAsync(bool forceDownload)
        {
            // For example, after a successful download at 10:00 with the default interval, a call
            // at 10:03 does nothing and a call at 10:06 downloads if a driver is set; a forced
            // call skips both checks and may query with operator Id 0.
            if (forceDownload ||
                (_lastDownload + DownloadInterval < DateTimeOffset.Now &&
                 _driverContextService.CurrentDriver != null))
            {
                if (DriverLogEntrySyncService!=null)
                {
                    Log.Verbose("DutyDayService | Starting driver log entry sync before refreshing duty days");

                    // Pending driver log entries are uploaded and awaited before the duty day
                    // query is sent.
                    await DriverLogEntrySyncService.UploadAsync();

                    Log.Verbose("DutyDayService | Finished driver log entry sync, continuing with refreshing duty days");
                }
                Log.Debug($"DutyDayService | Downloading duty days, Operator Id {_driverContextService?.CurrentDriver?.Id ?? 0}, is forced? {forceDownload}");

                var query = new GetDutyDaysQuery(
                    _driverContextService?.CurrentDriver?.Id ?? 0,
                    DateTimeOffset.Now.Subtract(MaxHistoryAge),
                    DateTimeOffset.Now.Add(DownloadHistoryAge));

                // A null or failed result leaves _lastDownload unchanged, so the next call retries
                // without waiting for the interval.
                var days = await _commandQueryRunner.HandleOnlineQuery<GetDutyDaysQuery, IEnumerable<IDutyDay>>(query);

                if (days != null && days.IsSuccessful)
                {
                    _lastDownload = DateTimeOffset.Now;

                    Log.Debug($"DutyDayService | Downloaded {days?.Result?.Count()} duty days | {days?.Result?.Count(day => !day.CertifiedOn.HasValue)} uncertified duty days");

                    var command = new SaveDutyDaysCommand(days.Result, _driverContextService?.CurrentDriver?.Id ?? 0, true);
                    await _commandQueryRunner.HandleLocalCommand<SaveDutyDaysCommand>(command);
                }
                else
                {
                    Log.Info($"DutyDayService | Failed to download duty days");
                }
            }
        }

        public Task<IDutyDay> GetDutyDayAsync(DateTime date, IHosRuleSet rules)
        {
            // The offset comes from the rule set's time zone at that date. The DateTimeOffset
            // constructor throws if the date's Kind is Utc or Local and this offset does not match
            // it.
            var offset = rules.TimeZoneInfo.GetUtcOffset(date);
            var dateTimeOffset = new DateTimeOffset(date, offset);

            return GetDutyDayAsync(dateTimeOffset);
        }

        public Task<IDutyDay> GetDutyDayAsync(DateTimeOffset timestamp)
        {
            // With no current driver the query runs for operator Id 0.
            var query = new GetDutyDayQuery(_driverContextService?.CurrentDriver?.Id ?? 0, timestamp);
            return _commandQueryRunner.HandleLocalQuery<GetDutyDayQuery, IDutyDay>(query);
        }

        public Task<IDutyDay> GetByIdAsync(int id)
        {
            // This looks up the day by Id alone and does not filter by the current driver.
            var query = new GetDutyDayQuery(id);
            return _commandQueryRunner.HandleLocalQuery<GetDutyDayQuery, IDutyDay>(query);
        }

        public async Task<string> GetShippingDocumentsForDutyDayAsync(DateTimeOffset? timestamp = null)
        {
            var selectedTime = timestamp ?? DateTimeOffset.Now;
            // The Date value has an unspecified Kind, so its implicit conversion to DateTimeOffset
            // takes the device's local offset instead of a rule set time zone.
            var currentDay = await GetDutyDayAsync(selectedTime.Date);

            if (currentDay is not null)
            {
                // For example, if the selected time is 03:00 and today's duty day starts at 06:00,
                // today's day has not begun yet, so the previous day's shipping number is
                // returned.
                if (selectedTime > currentDay?.DayStart)
                {
                    return currentDay.ShippingNumber;
                }
            }

            // falling back to previous day
            var previousDay = await GetDutyDayAsync(selectedTime.Date.AddDays(-1));
            // Returns null when there is no duty day for the previous date either.
            return previousDay?.ShippingNumber;
        }

        public async Task PurgeHistory()
        {
            //Only attempt to purge once per interval
            if (_lastPurge + DownloadInterval < DateTimeOffset.Now)
            {
                // The cutoff matches the start of the download window, so purged days are not
                // downloaded again.
                var command = new PurgeDutyDaysCommand(DateTimeOffset.Now.Subtract(MaxHistoryAge));

                await _commandQueryRunner.HandleLocalCommand<PurgeDutyDaysCommand>(command);
                // The timestamp is set only after the command finishes, so a purge that throws is
                // tried again on the next call.
                _lastPurge = DateTimeOffset.Now;
            }
        }

        public async Task UploadAsync()
        {
            var operatorId = _driverContextService?.CurrentDriver?.Id ?? 0;

            if (operatorId != 0)
            {
                // Only a starting bound is given, so future days are included as well.
                var localDutyDays = await _commandQueryRunner.HandleLocalQuery<GetDutyDaysQuery, IEnumerable<IDutyDay>>(new GetDutyDaysQuery
                {
                    OperatorId = operatorId,
                    LogDateStartingOn = DateTimeOffset.Now.Add(-MaxHistoryAge),
                });

                Log.Debug($"DutyDayService | Upload Duty Days: Found {localDutyDays.Count()} duty days for Operator Id {operatorId}");

                //Find all unsynced duty days that have a server Id
                var days = localDutyDays.Where(x => !x.IsSynced && x.Id!=0);

                Log.Debug($"DutyDayService | Upload Duty Days: Found {days.Count()} unsycned days");

                //For each duty day, send to server
                foreach (var unsyncedDay in days)
                {
                    //Send to server - the result may be null if the transaction failed
                    var dayChangeResult = await
                        _commandQueryRunner.HandleOnlineCommand(new SaveDutyDayCommand() { DutyDay = unsyncedDay });

                    //If success, mark as synced
                    if (dayChangeResult?.IsSuccessful == true)
                    {
                        await _commandQueryRunner.HandleLocalCommand(new MarkDutyDayAsSyncedCommand { LocalId = unsyncedDay.LocalId });
                    }
                }
            }
        }

        public async Task DownloadAndUpload()
        {
            // The download is still limited by the interval, while the upload always runs when a
            // driver is set.
            await DownloadAsync();
            await UploadAsync();
        }

        public async Task<bool> SumbitLogsToFMCSA(DateTimeOffset start, DateTimeOffset end, bool viaEmail, string comment)
        {
            SubmitDriverLogsToFmcsaCommand submitCommand = new SubmitDriverLogsToFmcsaCommand();

            if (_vehicleContextService?.CurrentVehicle != null)
            {
                // Include the last known vehicle location with the submission
                var hosVehicleLocation = _vehicleGatewayDataService.GetLastKnownLocation(_vehicleContextService.CurrentVehicle.Id);
                // A missing location is sent as latitude and longitude 0.
                submitCommand.Latitude = hosVehicleLocation?.Latitude ?? 0m;
                submitCommand.Longitude = hosVehicleLocation?.Longitude ?? 0m;

                // Also include the latest reported engine hours and odometer
                var engineControlModuleReading = _vehicleGatewayDataService.GetLastKnownEngineReading(_vehicleContextService.CurrentVehicle.Id);
                submitCommand.EngineHours = engineControlModuleReading?.TotalEngineHours ?? 0m;
                // Uses the engine odometer first, then the derived odometer, then 0.
                submitCommand.Odometer = engineControlModuleReading?.EngineOdometer ?? engineControlModuleReading?.DerivedOdometer ?? 0m;
            }

            // An empty string is sent when no installation info is available.
            submitCommand.InstallationId = (await _appInfoService.GetInstallationInfo())?.AnalyticId ?? string.Empty;
            // Motor carrier Id 0 is sent when no carrier is set.
            submitCommand.MotorCarrierId = _driverContextService?.CurrentMotorCarrier?.Id ?? 0;
            submitCommand.StartingOn = start;
            submitCommand.EndingOn = end;
            submitCommand.Comment = comment;
            submitCommand.SendViaEmail = viaEmail;

            var instanceCommandResult = await _commandQueryRunner.HandleOnlineCommand(submitCommand);
            // Returns false when the result is null or not successful.
            if (instanceCommandResult?.IsSuccessful ?? false)
            {
                return true;
            }
            return false;
        }

        public async Task UpdateShippingDocumentsAsync(DateTimeOffset start, string newShippingDocuments)
        {
            // Shipping documents can only be set on a day that already exists locally; otherwise
            // the change is logged and dropped.
            var existing = await GetDutyDayAsync(start);

            if (existing == null)
            {
                Log.Error("DutyDayService | User attempted to enter shipping documents for a driver log that had not been started. "
                    + $"Target date: {start}, shipping documents: {newShippingDocuments}");
                return;
            }

            Log.Info($"DutyDayService | Updating shipping documents for {existing.DayStart} from [{existing.ShippingNumber}] to [{newShippingDocuments}]");

            existing.ShippingNumber = newShippingDocuments;

            // Only the changed day is saved, with the flag set to false here instead of the true
            // used when saving downloaded days.
            var command = new SaveDutyDaysCommand(new[] { existing }, _driverContextService?.CurrentDriver?.Id ?? 0, false);
            await _commandQueryRunner.HandleLocalCommand<SaveDutyDaysCommand>(command);

            // This is unlikely but just incase a schedule was updated and downloaded while the duty day was in scratch mode
            if (existing.Id == 0)
            {
                // The forced download is not awaited, so this method returns before it ends and
                // callers never see its exceptions. It also runs the driver log entry upload first
                // when that service is set.
                _ = DownloadIfNeededAsync(true);
            }
        }

        public Task<IEnumerable<IDutyDay>> GetKnownDutyDaysAsync()
        {
            // Uses the same window as the download but reads only the local store, so it returns
            // whatever the last save left there.
            var query = new GetDutyDaysQuery(_driverContextService?.CurrentDriver?.Id ?? 0,
                DateTimeOffset.Now.Subtract(MaxHistoryAge),
                DateTimeOffset.Now.Add(DownloadHistoryAge));

            return _commandQueryRunner.HandleLocalQuery<GetDutyDaysQuery, IEnumerable<IDutyDay>>(query);
        }
    }
}
