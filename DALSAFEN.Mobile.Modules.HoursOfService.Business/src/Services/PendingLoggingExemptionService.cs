/*
 * Decides whether a driver starts a shift under the 150 Air Mile logging exemption and records the
 * result in the driver log. StartListeningForChanges hooks driver and shift events: a driver
 * change re-runs RefreshAsync, and a new shift runs RefreshAsync and then ApplyExemptionIfValid.
 * RefreshAsync marks the exemption as pending when the active rule set exempts 150 Air Mile and
 * the current shift has no exemption entry yet. ApplyExemptionIfValid checks where the previous
 * shift ended and where the driver is now, then records the exemption and claims a rule exception,
 * or records the exemption followed by None and shows an alert.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business.Services
{
    internal class PendingLoggingExemptionService : IPendingLoggingExemptionService
    {
        /// <summary>
        /// Feet per mile; converts the mile distance to feet and also serves as the extra one-mile
        /// allowance in ValidateLocationAndTimestamp.
        /// </summary>
        private const double FEET_TO_MILE = 5280;
        private const string AUTO_RECORDED_ANNOTATION = "Automatically Recorded";

        /// <summary>
        /// Static, so every instance of the service reads and writes the same pending value, while
        /// PendingExemptionChanged belongs to each instance.
        /// </summary>
        private static HosLoggingExemption? _pendingExemption;
        public HosLoggingExemption? PendingExemption
        {
            get => _pendingExemption;
            private set
            {
                // The event fires only on a real change, so writing null over null or the same
                // exemption twice raises nothing.
                if (_pendingExemption != value)
                {
                    _pendingExemption = value;
                    PendingExemptionChanged?.Invoke();
                }
            }
        }
        internal event Action PendingExemptionChanged;
        /// <summary>
        /// Oldest acceptable age for a location fix, used both when validating a position and when
        /// deciding to request a fresh device fix.
        /// </summary>
        internal TimeSpan MaxLocationAge { get; set; } = TimeSpan.FromMinutes(5);

        private readonly IDriverLogService _driverLogService;
        private readonly IDriverContextService _driverContext;
        private readonly IVehicleContextService _vehicleContextService;
        private readonly IVehicleGatewayDataService _vehicleGatewayDataService;
        private readonly IHosRulesService _hosRulesService;
        private readonly IXamarinEssentialsGeolocationService _locationService;
        private readonly IPopUpService _popUpService;
        private readonly IPlatformServices _platformServices;
        private readonly IDutyExceptionService _dutyExceptionService;

        public PendingLoggingExemptionService(IDriverLogService driverLogService, IDriverContextService driverContext, IVehicleContextService vehicleContextService,
                                              IVehicleGatewayDataService vehicleGatewayDataService, IHosRulesService hosRulesService, IXamarinEssentialsGeolocationService locationService,
                                              IPopUpService popUpService, IPlatformServices platformServices, IDutyExceptionService dutyExceptionService)
        {
            _driverLogService = driverLogService;
            _driverContext = driverContext;
            _vehicleContextService = vehicleContextService;
            _vehicleGatewayDataService = vehicleGatewayDataService;
            _hosRulesService = hosRulesService;
            _locationService = locationService;
            _popUpService = popUpService;
            _platformServices = platformServices;
            _dutyExceptionService = dutyExceptionService;
        }

        /// <summary>
        /// Each call adds another pair of handlers, so calling it twice makes every driver change
        /// or new shift run the work twice.
        /// </summary>
        public void StartListeningForChanges()
        {
            Log.Debug("PendingLoggingExemptionService | starting to listen for changes");

            _driverContext.CurrentDriverChanged += (sender, driver) =>
            {
                Log.Info("PendingLoggingExemptionService | Detected driver change. Refreshing status");
                RefreshAsync();
            };

            // RefreshAsync must finish first so PendingExemption reflects the new shift before
            // ApplyExemptionIfValid reads it.
            _driverLogService.NewShiftStarted += async (sender, e) =>
            {
                Log.Info("PendingLoggingExemptionService | Detected new shift. Refreshing and updating");
                await RefreshAsync();
                await ApplyExemptionIfValid();
            };
        }

        /// <summary>
        /// Sets PendingExemption to AirMile150 only when the rule set's exempt log type is
        /// AirMile150 and no LoggingExemptionChange entry exists from the last shift's start up to
        /// now; every other case clears it.
        /// </summary>
        public async Task RefreshAsync()
        {
            // hos rules need to exempt 150 Air Mile (note hos exemption is from the 14 work hour day rule)
            if (_hosRulesService.GetCurrentRuleSet()?.ExemptLogTypeId == HosDefaultLoggingExemption.AirMile150)
            {
                var containsLoggingExemptionEvent = false;

                // Takes the last shift of the current log cycle; when that shift or its Start is
                // missing, no entries are read and the flag stays false, so the exemption is
                // marked pending.
                var lastShift = (await _driverLogService.GetCurrentDriverLogCycleAsync())?.Shifts?.LastOrDefault();
                if (lastShift?.Start != null)
                {
                    // check if driver already has an exemption event this shift
                    var driverLogEntries = await _driverLogService.GetDriverLogEntries(lastShift.Start.Value, DateTimeOffset.Now);
                    containsLoggingExemptionEvent = driverLogEntries?.Any(entry => entry.EventType == HosEventType.LoggingExemptionChange) ?? false;
                }

                if (!containsLoggingExemptionEvent)
                {
                    Log.Info("PendingLoggingExemptionService | HOS rules are for 150 Air Mile logging exemption and no logging exemption entries found for current driver log. Marking 150 Air Mile exemption as pending");
                    PendingExemption = HosLoggingExemption.AirMile150;
                }
                else
                {
                    Log.Info("PendingLoggingExemptionService | HOS rules are for 150 Air Mile logging exemption but logging exemption entries exist for current driver log. Not marking 150 Air Mile exemption as pending");
                    PendingExemption = null;
                }
            }
            else
            {
                Log.Debug("PendingLoggingExemptionService | HOS rules exclude 150 Air Mile");
                PendingExemption = null;
            }
        }

        /// <summary>
        /// Returns true only when the pending exemption was written to the driver log; nothing
        /// happens unless an exemption is pending, the rule set has a work location, and the latest
        /// shift contains an active duty period.
        /// </summary>
        private async Task<bool> ApplyExemptionIfValid()
        {
            var appliedExemption = false;
            bool? atWorkLocationCurrently = null;
            var finishedLastShiftAtWorkLocation = false;

            var rulesSet = _hosRulesService.GetCurrentRuleSet();
            var workLocation = rulesSet?.WorkLocation;

            Log.Debug("PendingLoggingExemptionService | Checking if pending exemption can be applied");
            if (PendingExemption != null && workLocation != null)
            {
                var driverLogCycles = await _driverLogService.GetDriverLogCyclesAsync();
                var lastShift = driverLogCycles?.LastOrDefault()?.Shifts?.LastOrDefault();
                // Comparing with true treats a null shift or null section list as "no active
                // duty", so the method returns false without touching the pending state.
                if (lastShift?.Sections?.Any(section => section.SectionType == HosDriverLogSectionType.ActiveDutyPeriod) == true)
                {
                    // verify last shift ended at the work location so we can start 150 AM on a new shift
                    var previousShift = driverLogCycles?.LastOrDefault()?.Shifts?.Reverse()?.Skip(1)?.FirstOrDefault();
                    if (previousShift != null && rulesSet != null)
                    {
                        // Missing Start or End widen the range to the min or max date; a known End
                        // is pulled back one millisecond to keep the upper bound just before it.
                        var driverLogEntries = (await _driverLogService.GetDriverLogEntries(previousShift.Start ?? DateTimeOffset.MinValue, previousShift.End?.AddMilliseconds(-1) ?? DateTimeOffset.MaxValue))
                            ?.Where(entry => entry.EventType == HosEventType.OperatorDutyStatusChange);

                        // EventCode is cast to a duty status so it can be matched against the rule
                        // set's on-duty statuses.
                        var lastActiveDuty = driverLogEntries?.LastOrDefault(entry => rulesSet.OnDutyStatuses.Contains((HosOperatorDutyStatus)entry.EventCode));
                        // A previous shift with no on-duty DriverLog entry yields no shift end
                        // entry. The shift end is taken as the first entry strictly after the
                        // last on-duty one.
                        var shiftEndEntry = lastActiveDuty == null ? null : driverLogEntries.FirstOrDefault(entry => entry.EventOccurredOn > lastActiveDuty.EventOccurredOn);

                        // A latitude and longitude that are both zero, or both missing, count as
                        // no recorded position.
                        if (shiftEndEntry != null && (shiftEndEntry.Latitude.GetValueOrDefault() != 0 || shiftEndEntry.Longitude.GetValueOrDefault() != 0))
                        {
                            // DateTimeOffset.Now is passed as the timestamp and both coordinates
                            // are non-null, so for a positive MaxLocationAge only the distance
                            // decides the result.
                            finishedLastShiftAtWorkLocation = ValidateLocationAndTimestamp(workLocation, (double?)shiftEndEntry.Latitude ?? 0, (double?)shiftEndEntry.Longitude ?? 0, DateTimeOffset.Now) ?? true;
                        }
                        else
                        {
                            Log.Warning("PendingLoggingExemptionService | Could not find location at end of last shift, assuming at work location.");
                            finishedLastShiftAtWorkLocation = true;
                        }
                    }
                    else
                    {
                        // With no previous shift, or no rule set, the previous shift is taken as
                        // ending at the work location.
                        finishedLastShiftAtWorkLocation = true;
                    }

                    // verify driver is within distance of the work location
                    if (_vehicleContextService?.CurrentVehicle is IConnectedMotorCarrierVehicle vehicle)
                    {
                        var location = _vehicleGatewayDataService.GetLastKnownLocation(vehicle.Id);

                        // Gateway positions that are missing, stale or without coordinates give
                        // null, which falls through to the device location below.
                        atWorkLocationCurrently = ValidateLocationAndTimestamp(workLocation, (double?)location?.Latitude, (double?)location?.Longitude, location?.Timestamp);
                    }

                    if (!atWorkLocationCurrently.HasValue)
                    {
                        try
                        {
                            var geoLocation = await _locationService.GetLastKnownLocationAsync();
                            // A last-known fix older than MaxLocationAge, or none at all, triggers
                            // a fresh request with a 10 second timeout.
                            if (geoLocation is null || geoLocation.Timestamp < DateTimeOffset.Now.Subtract(MaxLocationAge))
                            {
                                geoLocation = await _locationService.GetLocationAsync(TimeSpan.FromSeconds(10));
                            }

                            if (geoLocation != null)
                            {
                                atWorkLocationCurrently = ValidateLocationAndTimestamp(workLocation, geoLocation.Latitude, geoLocation.Longitude, geoLocation.Timestamp);
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure while reading the device location leaves the current
                            // position undetermined instead of stopping the check.
                            Log.Error(e, "While trying to get device location");
                        }
                    }

                    if (atWorkLocationCurrently == true)
                    {
                        Log.Info("PendingLoggingExemptionService | Operator seems to be at work location now");
                    }
                    else if (atWorkLocationCurrently == false)
                    {
                        Log.Info("PendingLoggingExemptionService | Operator seems to NOT be at work location now");
                    }
                    else
                    {
                        // An unknown position is treated as being at the work location, so the
                        // driver is not taken off the exemption for lack of data.
                        atWorkLocationCurrently = true;
                        Log.Info("PendingLoggingExemptionService | Can't determine operator's current location, assuming at work location");
                    }

                    if (atWorkLocationCurrently == true && finishedLastShiftAtWorkLocation)
                    {
                        // RecordEnteredLoggingExemption reads PendingExemption.Value, so it runs
                        // only while an exemption is still pending.
                        if (PendingExemption != null)
                        {
                            appliedExemption = await RecordEnteredLoggingExemption();
                        }

                        PendingExemption = null;
                    }
                    else
                    {
                        if (atWorkLocationCurrently == false || !finishedLastShiftAtWorkLocation)
                        {
                            // The previous-shift failure takes priority: when both checks fail,
                            // the alert names the last-location reason.
                            var reason = string.Empty;
                            if (!finishedLastShiftAtWorkLocation)
                            {
                                Log.Info("PendingLoggingExemptionService | Previous shift did not end at work location, clearing pending exemption");
                                reason = Strings.LoggingExemption_Error_InvalidLastLocation;
                            }
                            else
                            {
                                Log.Info("PendingLoggingExemptionService | Not starting shift at work location, clearing pending exemption");
                                reason = Strings.LoggingExemption_Error_InvalidCurrentLocation;
                            }

                            await RecordEnteredLoggingExemption();
                            // After the pending exemption is recorded, None is recorded right
                            // after it, so the log ends on no exemption.
                            await _driverLogService.RecordLoggingExemptionChangeAsync(HosLoggingExemption.None, null, false);

                            PendingExemption = null;

                            // The alert runs on the main thread and is not awaited, so this method
                            // returns before the driver dismisses it.
                            _platformServices.BeginInvokeOnMainThread(async () =>
                            {
                                await _popUpService.DisplayAlert(Strings.LoggingExemption_Title, $"{reason}{Environment.NewLine}{Strings.LoggingExemption_Error_SwitchToFullGrid}", Strings.LoggingExemption_Button_Accept);
                            });
                        }
                        else
                        {
                            Log.Debug("PendingLoggingExemptionService | Not enough info yet to determine if operator can enter logging exemption");
                        }
                    }
                }
            }

            return appliedExemption;
        }

        /// <summary>
        /// Returns true once the log change is written; a later failure in ClaimAsync is logged but
        /// still returns true, while a null PendingExemption throws from Value and is caught,
        /// returning false.
        /// </summary>
        private async Task<bool> RecordEnteredLoggingExemption()
        {
            var appliedExemption = false;

            try
            {
                await _driverLogService.RecordLoggingExemptionChangeAsync(PendingExemption.Value, null, false);
                appliedExemption = true;
                await _dutyExceptionService.ClaimAsync(new LoggingExemptionException(), AUTO_RECORDED_ANNOTATION);
            }
            catch (Exception e)
            {
                Log.Error(e, null);
            }

            return appliedExemption;
        }

        /// <summary>
        /// Returns null when the timestamp is missing or not newer than Now minus MaxLocationAge,
        /// or either coordinate is missing; otherwise returns whether the driver is within the
        /// radius plus one mile.
        /// </summary>
        private bool? ValidateLocationAndTimestamp(ILandmark workLocation, double? latitude, double? longitude, DateTimeOffset? timestamp)
        {
            if (timestamp > DateTimeOffset.Now.Subtract(MaxLocationAge) && latitude != null && longitude != null)
            {
                var distance = _locationService.GetDistanceInMiles(workLocation.Latitude, workLocation.Longitude, latitude.Value, longitude.Value);

                // Example: radius 500 ft allows 500 + 5280 = 5780 ft; 1.05 miles is 5544 ft and
                // passes, 1.2 miles is 6336 ft and fails.
                return workLocation.RadiusInFeet + FEET_TO_MILE > (distance * FEET_TO_MILE); // intentionally giving driver 1 mile of range
            }

            return null;
        }

        /// <summary>
        /// Rule exception claimed with the "Automatically Recorded" annotation once the exemption
        /// is applied; it changes no drive or shift limits and needs no claim comment.
        /// </summary>
        private class LoggingExemptionException : IHosRuleException
        {
            public int ExceptionTypeId => 4;
            public TimeSpan? DriveTimeLimitOffset => null;
            public TimeSpan? ShiftTimeLimitOffset => null;
            public bool BypassShiftRestBreak => false;
            public string DisplayName => "150 Air Mile Exemption";
            public bool ClaimCommentRequired => false;
        }
    }
}
