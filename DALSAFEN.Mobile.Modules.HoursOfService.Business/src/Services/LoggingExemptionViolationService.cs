/*
 * Ends a driver's air-mile logging exemption when the operator is found too far from the rule
 * set's work location, or when a violation calculation reports an exceeded shift or cycle limit.
 * RefreshIfNeededAsync reads the exemption of the cycle's last shift, asks for violations again
 * when the last calculation is older than MaxAge, and then checks the distance. The handlers
 * attached by StartListeningForChanges turn new exemption entries into violation-message
 * recalculation and exceeded limits into an exit. Both paths end in ExitExemption, which tries a
 * named critical section, waits briefly for the exemption's start entry, records the change to
 * None and shows an alert. LastCalculation is static and shared by every instance.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Commands;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Log = DALSAFEN.Shared.Mobile.Framework.Services.Log; 

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class LoggingExemptionViolationService : ILoggingExemptionViolationService
    {
        private readonly IDriverLogService _driverLogService;
        private readonly IViolationsService _violationsService;
        private readonly IVehicleContextService _vehicleContextService;
        private readonly IVehicleGatewayDataService _vehicleGatewayDataService;
        private readonly IXamarinEssentialsGeolocationService _geolocationService;
        private readonly IHosRulesService _hosRulesService;
        private readonly IDriverContextService _driverContextService;
        private readonly IPendingLoggingExemptionService _pendingLoggingExemptionService;
        private readonly ICommandQueryRunner _commandQueryRunner;
        private readonly IPopUpService _popupService;
        private readonly ICriticalSectionManager _criticalSectionManager;
        private readonly IPlatformServices _platformServices;
        private readonly IPermissionManager _permissionManager;
        /// <summary>
        /// Fixed key that every ExitExemption call passes to the critical section manager, so all
        /// exits contend for the same section.
        /// </summary>
        private const string CriticalSectionName = "C0AFD8E4-6BF8-4A14-BCF4-1FD3A312C4C5";
        /// <summary>
        /// Converts statute miles to nautical miles, so 100 miles becomes 86.8976 nautical miles
        /// before it is compared with the 150 limit.
        /// </summary>
        private const double MILES_TO_NAUTICAL_MILES = 0.868976;
        /// <summary>
        /// Upper bound on how long an exit waits for the exemption's start entry before recording
        /// the change anyway.
        /// </summary>
        public TimeSpan WaitForLoggingExemptionPendingEntry { get; set; } = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Used twice: as the age after which violations are recalculated, and as the maximum age
        /// of a location fix that the distance check will accept.
        /// </summary>
        public TimeSpan MaxAge { get; set; } = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Starts at MinValue, so MinValue plus five minutes is earlier than now and the first
        /// refresh always requests violations.
        /// </summary>
        public static DateTimeOffset LastCalculation { get; set; } = DateTimeOffset.MinValue;

        public LoggingExemptionViolationService(
            IDriverLogService driverLogService,
            IViolationsService violationsService,
            IVehicleContextService vehicleContextService,
            IVehicleGatewayDataService vehicleGatewayDataService,
            IXamarinEssentialsGeolocationService geolocationService,
            IHosRulesService hosRulesService,
            IDriverContextService driverContextService,
            IPendingLoggingExemptionService pendingLoggingExemptionService,
            ICommandQueryRunner commandQueryRunner,
            IPopUpService popUpService,
            ICriticalSectionManager criticalSectionManager,
            IPlatformServices platformServices,
            IPermissionManager permissionManager)
        {
            _driverLogService = driverLogService;
            _violationsService = violationsService;
            _vehicleContextService = vehicleContextService;
            _vehicleGatewayDataService = vehicleGatewayDataService;
            _geolocationService = geolocationService;
            _hosRulesService = hosRulesService;
            _driverContextService = driverContextService;
            _pendingLoggingExemptionService = pendingLoggingExemptionService;
            _commandQueryRunner = commandQueryRunner;
            _popupService = popUpService;
            _criticalSectionManager = criticalSectionManager;
            _platformServices = platformServices;
            _permissionManager = permissionManager;
        }

        public async Task RefreshIfNeededAsync()
        {
            var driverLogCycle = await _driverLogService.GetCurrentDriverLogCycleAsync();
            // A missing cycle, missing shifts or an empty shift list all fall back to None, and
            // the refresh then does nothing.
            var loggingExemptionStatus = driverLogCycle?.Shifts?.LastOrDefault()?.LoggingExemption ?? HosLoggingExemption.None;
            if (loggingExemptionStatus != HosLoggingExemption.None)
            {
                // With LastCalculation at 10:00 and MaxAge of five minutes, a refresh at 10:06
                // asks for violations and one at 10:04 does not. LastCalculation is set only by
                // the ViolationsCalculated handler, so until that handler runs, every refresh
                // repeats this request.
                if (LastCalculation + MaxAge < DateTimeOffset.UtcNow)
                {
                    _violationsService.GetViolations(driverLogCycle);
                }

                // The returned distance is discarded; the call matters for its side effect of
                // exiting the exemption when the limit is exceeded.
                await ValidateDistanceLimit(loggingExemptionStatus);
            }
        }

        /// <summary>
        /// The two handlers run only after this is called; nothing in this class removes them.
        /// </summary>
        public void StartListeningForChanges()
        {
            _violationsService.ViolationsCalculated += ViolationsService_ViolationsCalculated;
            _driverLogService.EntryAdded += DriverLogService_EntryAdded;
        }

        private void DriverLogService_EntryAdded(object sender, IDriverLogEntry e)
        {
            if (e.EventType == HosEventType.LoggingExemptionChange)
            {
                // Only exemption change entries prompt a recalculation; all other entry types are
                // ignored here.
                _violationsService.CalculateViolationsMessages();
            }
        }

        /// <summary>
        /// Returns null for any exemption other than AirMile150. The result starts at 150 remaining
        /// out of 150, and is reduced only when a fresh, nonzero fix is found.
        /// </summary>
        public async Task<LoggingExemptionDistanceRemaining> ValidateDistanceLimit(HosLoggingExemption loggingExemption)
        {
            var rules = _hosRulesService.GetCurrentRuleSet();

            LoggingExemptionDistanceRemaining distanceRemaining = loggingExemption switch
            {
                HosLoggingExemption.AirMile150 => new LoggingExemptionDistanceRemaining { DistanceRemaining = 150, MaxDistance = 150 },
                _ => null
            };

            // Without a work location in the current rules there is nothing to measure from, so
            // the untouched result is returned.
            if (rules?.WorkLocation != null && distanceRemaining?.MaxDistance > 0)
            {
                var lastOperatorLatitude = default(double?);
                var lastOperatorLongitude = default(double?);
                var lastOperatorLocationTimestamp = default(DateTimeOffset?);
                // A fix is kept only when it is younger than MaxAge and both coordinates are
                // present and nonzero. A null timestamp makes the lifted comparison false, so a
                // fix with no time is rejected.
                Action<double?, double?, DateTimeOffset?> checkOperatorLocation = (latitude, longitude, timestamp) =>
                {
                    if (timestamp + MaxAge > DateTimeOffset.UtcNow && latitude != null && latitude != 0 && longitude != null && longitude != 0)
                    {
                        lastOperatorLatitude = latitude.Value;
                        lastOperatorLongitude = longitude.Value;
                        lastOperatorLocationTimestamp = timestamp;
                    }
                };
                // Records which source was last tried, even if its fix was rejected; it appears
                // only in the violation warning.
                var usedLocationSource = string.Empty;

                // The vehicle gateway's fix is tried first; the device sources below run only when
                // it was not accepted.
                if (_vehicleContextService?.CurrentVehicle is IConnectedMotorCarrierVehicle car)
                {
                    var vehicleLocation = _vehicleGatewayDataService.GetLastKnownLocation(car.Id);
                    checkOperatorLocation((double?)vehicleLocation?.Latitude, (double?)vehicleLocation?.Longitude, (DateTimeOffset?)vehicleLocation?.Timestamp);
                    usedLocationSource = $"Asset [{car.Id}]";
                }

                // Without LocationAlways, device locations are not queried, but a valid vehicle
                // fix is still checked against the distance limit.
                var locationStatus = await _permissionManager.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationAlways>();

                // Entered when the device may be located or when the vehicle already supplied a
                // usable fix. Otherwise the status is only logged and the full distance is
                // returned.
                if (locationStatus == Xamarin.Essentials.PermissionStatus.Granted || lastOperatorLatitude.HasValue)
                {
                    // The cached device location is tried before a fresh query. Failures are
                    // logged and swallowed so the next source still runs.
                    if (!lastOperatorLatitude.HasValue)
                    {
                        try
                        {
                            var deviceLocation = await _geolocationService.GetLastKnownLocationAsync();
                            checkOperatorLocation(deviceLocation?.Latitude, deviceLocation?.Longitude, deviceLocation?.Timestamp);
                            usedLocationSource = "App Device last known location";
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }

                    if (!lastOperatorLatitude.HasValue)
                    {
                        try
                        {
                            // A fresh device fix is requested with a 10 second timeout, only when
                            // neither earlier source produced an accepted fix.
                            var deviceLocation = await _geolocationService.GetLocationAsync(TimeSpan.FromSeconds(10));
                            checkOperatorLocation(deviceLocation?.Latitude, deviceLocation?.Longitude, deviceLocation?.Timestamp);
                            usedLocationSource = "App Device current location";
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }

                    if (lastOperatorLatitude.HasValue && lastOperatorLongitude.HasValue)
                    {
                        // Measured in miles between the work location and the accepted fix; the
                        // raw miles are kept for the warning text.
                        var DistanceMiles = _geolocationService.GetDistanceInMiles(rules.WorkLocation.Latitude, rules.WorkLocation.Longitude, lastOperatorLatitude.Value, lastOperatorLongitude.Value);
                        var distanceNauticalMiles = DistanceMiles * MILES_TO_NAUTICAL_MILES;
                        // An operator 120 miles away is about 104.28 nautical miles out, leaving
                        // about 45.72. At 180 miles, about 156.42 nautical miles exceeds 150, so
                        // the remaining distance is clamped to 0 and the exemption is exited.
                        distanceRemaining.DistanceRemaining = distanceRemaining.MaxDistance - distanceNauticalMiles;

                        if (distanceNauticalMiles > distanceRemaining.MaxDistance)
                        {
                            distanceRemaining.DistanceRemaining = 0;

                            Log.Warning($"LoggingExemptionViolationService | Operator violated max exemption distance. At " +
                                $"{lastOperatorLocationTimestamp}, location was {lastOperatorLatitude}, {lastOperatorLongitude} " +
                                $"as seen by {usedLocationSource} " +
                                $"which is {DistanceMiles} from {rules.WorkLocation.Name} " +
                                $"({rules.WorkLocation.Latitude}, {rules.WorkLocation.Longitude})");

                            await ExitExemption(true);
                        }
                    }
                }
                else
                {
                    Log.Warning($"LoggingExemptionViolationService | ValidateDistanceLimit detected {locationStatus} when querying permissions to locate user");
                }
            }

            return distanceRemaining;
        }

        /// <summary>
        /// Runs after each violation calculation. Only shift or cycle entries with ExceededLimit
        /// trigger an exit, and a null list counts as none. ExitExemption catches its own
        /// exceptions, which matters in an async void handler. LastCalculation is stamped after the
        /// exit completes, whether or not anything was exceeded.
        /// </summary>
        private async void ViolationsService_ViolationsCalculated(IDriverLogCycle sourceCycle, System.Collections.Generic.IEnumerable<IViolationWarningBase> violations)
        {
            if (violations?.Any(v => v.ExceededLimit && (v.ViolationType == HosViolationType.Shift || v.ViolationType == HosViolationType.Cycle)) ?? false)
            {
                await ExitExemption(false);
            }

            LastCalculation = DateTimeOffset.UtcNow;
        }

        private async Task ExitExemption(bool violatedDistance)
        {
            // A random tag from 1 to 9999 is put into every log line of one run, so interleaved
            // runs can be told apart.
            var runInstance = new Random(Environment.TickCount).Next(1, 10000);
            var enteredSection = false;

            try
            {
                if (violatedDistance)
                    LogVerbose("ExitExemption - Operator violated max exemption distance", runInstance);
                else
                    LogVerbose("ExitExemption - Operator violated cycle or shift limits", runInstance);

                // A busy section is only logged; the method goes on to try entering it anyway.
                if(_criticalSectionManager.IsBusy(CriticalSectionName))
                {
                    LogVerbose("ExitExemption - Should be exiting logging exemption, but another check is currently running", runInstance);
                }
                LogVerbose("ExitExemption - About to enter critical section", runInstance);
                // Execution continues whether or not the section was entered; the flag only
                // controls the release in finally.
                enteredSection = await _criticalSectionManager.TryEnterSectionAsync(CriticalSectionName);
                if (enteredSection)
                {
                    LogVerbose("ExitExemption - Entered critical section", runInstance);
                }
                else
                {
                    LogVerbose("ExitExemption - Failed to enter critical section", runInstance);
                }

                var loggingExemptionStatus = await _driverLogService.GetCurrentLoggingExemptionAsync();

                // Only AirMile150 is exited; any other exemption is left in place and merely
                // logged.
                if (loggingExemptionStatus == HosLoggingExemption.AirMile150)
                {
                    LogVerbose("ExitExemption - Current shift is currently in a logging exemption, exiting exemption now", runInstance);
                    // Before the exit is written, this waits until the exemption's start entry is
                    // recorded or the timeout passes.
                    await WaitForPendingLoggingExemptionToStartIfNeeded(runInstance);

                    // The annotation says whether the distance or the time limits caused the exit.
                    await _driverLogService.RecordLoggingExemptionChangeAsync(
                        HosLoggingExemption.None,
                        violatedDistance ? Strings.AirMile_DistanceViolation_Annotation : Strings.AirMile_TimeViolation_Annotation,
                        true);
                    if (violatedDistance)
                    {
                        // Only a distance exit issues the exceeded command, stamped with local
                        // time and the current driver, which may be null.
                        await _commandQueryRunner.HandleLocalCommand(new MarkAirMileExemptionAsExceededCommand(DateTimeOffset.Now, _driverContextService?.CurrentDriver));
                    }

                    // The alert is queued on the main thread and not awaited, so the section can
                    // be released before it is shown.
                    _platformServices.BeginInvokeOnMainThread(async () =>
                    {
                        await _popupService.DisplayAlert(
                            Strings.LoggingExemption_Title,
                            violatedDistance ? Strings.PopUp_ExceededAirMileExemption : Strings.PopUp_ViolatedAirMileExemption,
                            Strings.LoggingExemption_Button_Accept);
                    });
                }
                else
                {
                    LogVerbose("ExitExemption - Current shift was not currently in a logging exemption, skipping", runInstance);
                }

            }
            catch (Exception ex)
            {
                // Every failure is logged with the run tag and not rethrown, so neither caller
                // sees an exception from here.
                Log.Error(ex, $"LoggingExemptionViolationService | {runInstance} | ExitExemption - While exiting logging exemption");
            }
            finally
            {
                // The section is released whenever it was entered, even after an exception.
                if (enteredSection)
                {
                    _criticalSectionManager.ExitSection(CriticalSectionName);
                    LogVerbose("ExitExemption - Exited critical section", runInstance);
                }
            }
        }

        private void LogVerbose(string message, int runInstance)
        {
            Log.Verbose($"LoggingExemptionViolationService | {runInstance} | {message}");
        }

        /// <summary>
        /// Waits up to WaitForLoggingExemptionPendingEntry for an exemption start entry when the
        /// log since the last shift reset does not show one yet.
        /// </summary>
        private async Task WaitForPendingLoggingExemptionToStartIfNeeded(int runInstance)
        {
            var enterLoggingExemptionRecorded = new TaskCompletionSource<bool>();

            // Completes the wait on any exemption change entry whose code is not None.
            // TrySetResult ignores repeated entries after the first.
            void onLoggingExemptionEnterStarted(object sender, IDriverLogEntry newEntry)
            {
                if (newEntry != null
                    && newEntry.EventType == HosEventType.LoggingExemptionChange
                    && newEntry?.EventCode != (int)HosLoggingExemption.None)
                {
                    enterLoggingExemptionRecorded.TrySetResult(true);
                }
            }
            // Subscribing before the log is read means an entry added between the read and the
            // wait still completes the task.
            _driverLogService.EntryAdded += onLoggingExemptionEnterStarted;

            var lastReset = await _driverLogService.GetLastShiftResetTimeAsync();
            var startLogEntries = await _driverLogService.GetDriverLogEntries(lastReset, DateTimeOffset.Now);

            // Takes the latest exemption change since the last shift reset. If there is none, the
            // list is null, or its code is anything but 1, the method waits. A null list reaches
            // the pattern as null, which also fails the match.
            if (startLogEntries
                ?.Where(entry => entry.EventType == HosEventType.LoggingExemptionChange)
                ?.OrderBy(entry => entry.EventOccurredOn)
                ?.LastOrDefault() is not { EventCode: 1 })
            {
                LogVerbose("ExitExemption - waiting for pending exemption to be recorded", runInstance);

                // Races the start entry against the delay; with the default of 5 seconds, the exit
                // proceeds after at most that long either way.
                if (await Task.WhenAny(enterLoggingExemptionRecorded.Task, Task.Delay(WaitForLoggingExemptionPendingEntry)) == enterLoggingExemptionRecorded.Task)
                {
                    LogVerbose("ExitExemption - saw pending exemption recorded OK", runInstance);
                }
                else
                {
                    LogVerbose("ExitExemption - timed out waiting for pending exemption to be recorded", runInstance);
                }
            }
            else
            {
                LogVerbose("ExitExemption - exemption is already recorded", runInstance);
            }

            // Detaches the local handler so later entries no longer touch this completed wait.
            _driverLogService.EntryAdded -= onLoggingExemptionEnterStarted;
        }
    }
}
