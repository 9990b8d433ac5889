/*
 * Builds the read-only roadside inspection screen for the current driver and one selected day,
 * gathering license, carrier, vehicle, odometer, engine hours, trailers, co-driver, shipping
 * documents, location and exemption status into bindable properties. OnAppearing sets the date to
 * today and runs RefreshDataAsync, which calls the private refresh helpers in a fixed order and is
 * rerun whenever the selected date changes. The _isLoadingDetails and _refreshPending flags make
 * overlapping refresh requests run one after another. Leaving the screen requires the operator to
 * pass a PIN check first. Further commands open FMCSA log submission or the asset inspection
 * history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Popups;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    /// <summary>
    /// Inspection mode view model; it builds on the history tab base view model, which supplies
    /// CurrentDate, IsLoading, the driver log service and date change handling.
    /// </summary>
    internal class InspectionModeViewModel : BaseHistoryTabViewModel, IViewModelFor<InspectionModePage>, IHandleBackNavigation
    {
        #region Public Properties

        public IHosRuleSet HosRules
        {
            get { return GetValue<IHosRuleSet>(); }
            set { SetValue(value); }
        }

        public IDriversLicense CurrentDriversLicense
        {
            get { return GetValue<IDriversLicense>(); }
            set { SetValue(value); }
        }

        public string Trailers
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public IMotorCarrierVehicle Vehicle
        {
            get { return GetValue<IMotorCarrierVehicle>(); }
            set { SetValue(value); }
        }

        public string ShippingDocuments
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string OdometerRange
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public decimal? MilesToday
        {
            get { return GetValue<decimal?>(); }
            set { SetValue(value); }
        }

        public string EngineHours
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string CurrentLocation
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string FileComment
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string ExemptStatus
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public IUser CoDriver
        {
            get { return GetValue<IUser>(); }
            set { SetValue(value); }    
        }

        /// <summary>
        /// Read live from the driver context service rather than stored, so the view only sees a
        /// new value when OnAppearing raises change notification for it.
        /// </summary>
        public IDriver CurrentDriver => _driverContextService.CurrentDriver;
        public string ELD_ID => Strings.AboutPage_ELD_Identifier_Value;
        public string ELD_Manufacturer => Strings.AboutPage_Provider_Name;
        /// <summary>
        /// Always the localized "No" value; neither indicator is computed from vehicle data here.
        /// </summary>
        public string DiagnosticIndicator => Strings.InspectionMode_Value_DiagnosticIndicator_No;
        public string MalfunctionIndicators => Strings.InspectionMode_Value_MalfunctionIndicators_No;

        public IMotorCarrier CurrentCarrier => _driverContextService?.CurrentMotorCarrier;
        public ICommand SubmitViaEmailCommand { get; set; }
        public ICommand SubmitViaWebServiceCommand { get; set; }
        public ICommand ViewAssetInspectionsCommand { get; set; }
        #endregion

        #region Private Variables

        /// <summary>
        /// Maximum age, five minutes, of a vehicle or device position before it is treated as too
        /// old to describe the current location.
        /// </summary>
        private TimeSpan MaxLocationAge = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Set only after the first OnAppearing refresh completes, so CurrentDate notifications
        /// raised while the page first appears do not start extra refreshes.
        /// </summary>
        private bool _hasAppeared;
        /// <summary>
        /// True while RefreshDataAsync is running; used with _refreshPending to serialize
        /// refreshes.
        /// </summary>
        private bool _isLoadingDetails;
        /// <summary>
        /// Records that a refresh was requested while one was running, so the finally block of
        /// RefreshDataAsync runs exactly one more.
        /// </summary>
        private bool _refreshPending;

        private readonly IHosRulesService _hosRulesService;
        private readonly IDriversLicenseService _driversLicenseService;
        private readonly IDriverContextService _driverContextService;
        private readonly IShippingDocumentsService _shippingDocumentsService;
        private readonly IMotorCarrierVehicleListService _motorCarrierVehicleListService;
        private readonly IVehicleGatewayDataService _vehicleGatewayDataService;
        private readonly IVehicleHistoryService _vehicleHistoryService;
        private readonly IVehicleContextService _vehicleContextService;
        private readonly IXamarinEssentialsGeolocationService _geolocationService;
        private readonly ILocationDescriptionService _locationDescriptionService;
        private readonly IUserService _userService;
        private readonly IPendingLoggingExemptionService _pendingLoggingExemptionService;
        private readonly IInspectionService _inspectionService;
        #endregion

        public InspectionModeViewModel(IDriverLogService driverLogService,
                                       IHosRulesService hosRulesService,
                                       IDriversLicenseService driversLicenseService,
                                       IDriverContextService driverContextService,
                                       IShippingDocumentsService shippingDocumentsService,
                                       IMotorCarrierVehicleListService motorCarrierVehicleListService,
                                       IVehicleGatewayDataService vehicleGatewayDataService,
                                       IVehicleHistoryService vehicleHistoryService,
                                       IDutyExemptionService exemptionService,
                                       IVehicleContextService vehicleContextService,
                                       IXamarinEssentialsGeolocationService geolocationService,
                                       ILocationDescriptionService locationDescriptionService,
                                       IUserService userService,
                                       IPendingLoggingExemptionService pendingLoggingExemptionService, 
                                       IInspectionService inspectionService,
                                       IMapper mapper,
                                       IHosDateContext hosDateContext,
                                       IHosCalculationService hosCalculationService)
            : base(driverLogService, hosRulesService, hosDateContext, hosCalculationService, exemptionService,  mapper)
        {
            _hosRulesService = hosRulesService;
            _driversLicenseService = driversLicenseService;
            _driverContextService = driverContextService;
            _shippingDocumentsService = shippingDocumentsService;
            _motorCarrierVehicleListService = motorCarrierVehicleListService;
            _vehicleGatewayDataService = vehicleGatewayDataService;
            _vehicleHistoryService = vehicleHistoryService;
            _vehicleContextService = vehicleContextService;
            _geolocationService = geolocationService;
            _locationDescriptionService = locationDescriptionService;
            _userService = userService;
            _pendingLoggingExemptionService = pendingLoggingExemptionService;
            
            SubmitViaEmailCommand = new LoggingCommand(() =>
            {
                Submit_Logs_to_FMCSA(true);
            }, "User requested to submit logs via email to FMCSA", this);
            
            SubmitViaWebServiceCommand = new LoggingCommand(() =>
            {
                Submit_Logs_to_FMCSA(false);
            }, "User requested to submit logs via web service to FMCSA", this);

            // The command is enabled only while a current vehicle exists; RefreshDataAsync
            // re-evaluates this through ChangeCanExecute at the end of each refresh.
            ViewAssetInspectionsCommand = new LoggingCommand(Asset_Inspections, () => _vehicleContextService?.CurrentVehicle != null, "User requested to view asset inspections", this);

            _inspectionService = inspectionService;
        }

        /// <summary>
        /// Back navigation pushes the PIN validation page and waits for its boolean result; the
        /// page is popped only when validation returns true, otherwise the driver stays in
        /// inspection mode.
        /// </summary>
        protected override async void NavigateBack(object args)
        {
            Log.Info("User is attempting to exit inspection mode");
            if(await Navigator.PushWithResultAsync<ValidateOperatorPinViewModel, bool>(null, true))
            {
                await Navigator.PopAsync(this, true);
            }
            else
            {
                Log.Info("User didn't validate their PIN, staying in inspection mode");
            }
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();

            // Each appearance resets the selected day to today, dropping any earlier date the
            // inspector chose.
            CurrentDate = DateTime.Now.Date;

            var licenses = await _driversLicenseService.GetDriversLicenses();
            CurrentDriversLicense = licenses?.FirstOrDefault(license => license.IsCurrent);

            OnPropertyChanged(nameof(CurrentCarrier));
            OnPropertyChanged(nameof(CurrentDriver));
            // On the first appearance _hasAppeared is still false, so this notification does not
            // refresh; on later appearances it does, and the explicit refresh below is then queued
            // by the reentry guard.
            OnPropertyChanged(nameof(CurrentDate));
            OnPropertyChanged(nameof(CurrentLocation));

            await RefreshDataAsync();

            _hasAppeared = true;
        }

        protected override async void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only CurrentDate changes after the page has appeared trigger a refresh; every other
            // property change just passes through to the base class.
            if (propertyName == nameof(CurrentDate) && _hasAppeared)
            {
                await RefreshDataAsync();
            }
        }

        /// <summary>
        /// Date changes from the base class also refresh; together with the CurrentDate
        /// notification this can request two refreshes for one change.
        /// </summary>
        protected override async void OnDateChanged(object sender, EventArgs e)
        {
            base.OnDateChanged(sender, e);
            await RefreshDataAsync();
        }

        /// <summary>
        /// Loads every value shown for CurrentDate. Any exception from the helpers is caught and
        /// logged, leaving properties set before the failure in place and the rest unchanged.
        /// </summary>
        public async System.Threading.Tasks.Task RefreshDataAsync()
        {
            // Reentry guard. A date change raises both OnPropertyChanged and OnDateChanged, so a
            // refresh can start while another is still running. The later call is queued and
            // runs once the current refresh finishes.
            if (_isLoadingDetails)
            {
                _refreshPending = true;
                return;
            }

            try
            {
                IsLoading = true;
                _isLoadingDetails = true;

                // The rule set is read on every refresh because its time zone offset defines the
                // day boundaries below.
                HosRules = _hosRulesService.GetCurrentRuleSet();

                IEnumerable<IShippingDocument> currentShippingDocuments;
                // The day runs from midnight to the next midnight at the rule set's offset, using
                // CurrentDate's wall-clock ticks; for a date with offset -05:00 the window is
                // 00:00-05:00 to the next day's 00:00-05:00.
                var startTime = new DateTimeOffset(CurrentDate.Ticks, HosRules.TimeZoneOffset);
                var stopTime = new DateTimeOffset(CurrentDate.AddDays(1).Ticks, HosRules.TimeZoneOffset);
                currentShippingDocuments = await _shippingDocumentsService.GetCurrentShippingDocumentsAsync(startTime);
                if (currentShippingDocuments != null && currentShippingDocuments.Any())
                {
                    // Document descriptions are joined with a comma and no space; no documents or
                    // a null result clears the field.
                    ShippingDocuments = string.Join(",", currentShippingDocuments.Select(doc => doc.Documents));
                }
                else
                {
                    ShippingDocuments = null;
                }

                var selectedDayLogEntries = await _driverLogService.GetDriverLogEntries(startTime, stopTime);
                bool currentVehicleUpdated = false;
                // Only a window that has not ended yet, in practice today, can use the live trip
                // data; a past day always falls back to the log entries.
                if (stopTime > DateTimeOffset.Now)
                {
                    currentVehicleUpdated = await RefreshCurrentTripVehicleInfoAsync();
                }
                if (!currentVehicleUpdated)
                {
                    // Runs when the day is past, there is no current trip, or the trip's vehicle
                    // is not in the fleet list.
                    await RefreshVehicleInfoAsync(selectedDayLogEntries);
                }
                await RefreshTrailerDataAsync(selectedDayLogEntries, startTime, stopTime);
                await RefreshCoDriverInfoAsync(selectedDayLogEntries);

                CurrentLocation = await GetCurrentLocationDescription();

                #region Exemptions

                var exemption = HosLoggingExemption.None;
                // The exemption uses the newest LoggingExemptionChange entry of the day by
                // EventOccurredOn; its EventCode is cast to HosLoggingExemption, and a missing
                // code becomes the enum's zero value.
                var logEntries = await _driverLogService.GetDriverLogEntries(startTime, stopTime);
                if (logEntries != null
                    && logEntries.Any(entry => entry.EventType == HosEventType.LoggingExemptionChange))
                {
                    exemption = (HosLoggingExemption)(logEntries
                        .Where(entry => entry.EventType == HosEventType.LoggingExemptionChange)
                        .OrderBy(entry => entry.EventOccurredOn)
                        .LastOrDefault()?.EventCode).GetValueOrDefault();
                }

                // Check for edit exemption if it was not a past date
                if (exemption == HosLoggingExemption.None
                    && stopTime > DateTimeOffset.Now
                    && _pendingLoggingExemptionService?.PendingExemption is { } pendingLoggingExemption)
                {
                    exemption = pendingLoggingExemption;
                }

                // Any exemption other than None shows the single "Exempt" string; the specific
                // exemption kind is not displayed.
                if (exemption == HosLoggingExemption.None)
                {
                    ExemptStatus = Strings.InspectionMode_Value_NonExempt;
                }
                else
                {
                    ExemptStatus = Strings.InspectionMode_Value_Exempt;
                }
#endregion

                (ViewAssetInspectionsCommand as LoggingCommand).ChangeCanExecute();
            }
            catch (Exception ex)
            {
                Log.Error($"InspectionModeViewModel RefreshDataAsync Exception: {ex}");
            }
            finally
            {
                _isLoadingDetails = false;
                IsLoading = false;
                // A request that arrived during this refresh is run once more here, after the
                // flags are cleared, so it passes the guard.
                if (_refreshPending)
                {
                    _refreshPending = false;
                    await RefreshDataAsync();
                }
            }
        }

        /// <summary>
        /// Sets CoDriver from the newest entry of the day whose CoOperatorId is present and
        /// non-zero. Lookup tries the user service, then the driver context service, and finally a
        /// LoginUser holding only the id, so a known id never leaves CoDriver null.
        /// </summary>
        private async Task RefreshCoDriverInfoAsync(IEnumerable<IDriverLogEntry> selectedDayLogEntries)
        {
            var latestCoDriverEntry = selectedDayLogEntries?.Where(x => x.CoOperatorId is not null and not 0)
                                        .OrderByDescending(entry => entry.EventOccurredOn)?.Select(x => x.CoOperatorId);
            var latestCoDriverId = latestCoDriverEntry?.FirstOrDefault() ?? null;

            if(latestCoDriverId.HasValue && latestCoDriverId.Value != 0)
            {
                CoDriver = await _userService.GetUserAsync(latestCoDriverId.Value);
                
                if (CoDriver == null)
                {
                    CoDriver = await _driverContextService.GetUserByIdAsync(latestCoDriverId.Value);    
                }

                if(CoDriver == null)
                {
                    CoDriver = new LoginUser { Id = latestCoDriverId.Value};
                }
            }
            else
            {
                // No co-operator on any entry of the selected day clears a co-driver left from the
                // previously shown day.
                CoDriver = null;
            }
        }

        /// <summary>
        /// Fills vehicle, odometer and engine hour values from the day's log entries for the last
        /// vehicle used. The later lookups enumerate selectedDayLogEntries directly, so a null
        /// sequence raises an exception that RefreshDataAsync catches and logs.
        /// </summary>
        private async System.Threading.Tasks.Task RefreshVehicleInfoAsync(IEnumerable<IDriverLogEntry> selectedDayLogEntries)
        {
            var fleet = await _motorCarrierVehicleListService.GetCurrentMotorCarrierFleetAsync();
            // The last entry in sequence order with a non-zero AssetId picks the vehicle; with no
            // such entry the id is null and Vehicle becomes null.
            var lastVehicleId = selectedDayLogEntries?.LastOrDefault(log => log.AssetId.GetValueOrDefault() != 0)?.AssetId ?? null;
            Vehicle = fleet?.FirstOrDefault(vehicle => vehicle.Id == lastVehicleId);

            var closingVehicleLog = selectedDayLogEntries.LastOrDefault(log => log.AssetId == lastVehicleId);
            // The opening reading prefers the first entry for that vehicle carrying both an
            // odometer and engine hours, falling back to the first entry for the vehicle at all.
            var openingVehicleLog = selectedDayLogEntries.FirstOrDefault(log => log.AssetId == lastVehicleId && HasOdometerAndEngineHours(log));
            if(openingVehicleLog == null)
            {
                openingVehicleLog = selectedDayLogEntries.FirstOrDefault(log => log.AssetId == lastVehicleId);
            }

            decimal? firstOdometer = GetOdometer(openingVehicleLog);
            decimal? lastOdometer = GetOdometer(closingVehicleLog);
            // GetOdometer returns 0 rather than null when nothing is found, so zero is treated as
            // missing and the closing entry is moved back to the last one with usable readings.
            if (lastOdometer == null || lastOdometer == 0m)
            {
                closingVehicleLog = selectedDayLogEntries.LastOrDefault(log => log.AssetId == lastVehicleId && HasOdometerAndEngineHours(log));
                lastOdometer = GetOdometer(closingVehicleLog);
            }
            OdometerRange = $"{firstOdometer} - {lastOdometer}";
            // For an opening odometer of 120500 and a closing one of 120742, OdometerRange reads
            // "120500 - 120742" and MilesToday is 242.
            MilesToday = lastOdometer - firstOdometer;

            var firstEngineHours = GetEngineHours(openingVehicleLog);
            var lastEngineHours = GetEngineHours(closingVehicleLog);
            EngineHours = $"{firstEngineHours} - {lastEngineHours}";
        }

        /// <summary>
        /// A null entry gives false, because each lifted comparison against null is false.
        /// </summary>
        private bool HasOdometerAndEngineHours(IDriverLogEntry entry)
        {
            return (entry?.EngineOdometer > 0 
                   || entry?.DerivedOdometer > 0)
                   && entry?.TotalEngineHours > 0;
        }

        /// <summary>
        /// Uses the vehicle of the current trip and its engine readings since the trip started.
        /// Returns true as soon as the trip's vehicle is found in the fleet, even with no readings,
        /// so the caller skips the log-based values for that refresh.
        /// </summary>
        private async Task<bool> RefreshCurrentTripVehicleInfoAsync()
        {
            bool updatedForCurrentTrip = false;
            var currentTrip = await _vehicleHistoryService.GetCurrentAsync();
            // Matches a non-null trip whose AssetId is not zero; anything else leaves every
            // property unchanged and returns false.
            if (currentTrip is { AssetId: not 0 })
            {
                var fleet = await _motorCarrierVehicleListService.GetCurrentMotorCarrierFleetAsync();
                Vehicle = fleet?.FirstOrDefault(vehicle => vehicle.Id == currentTrip.AssetId);
                if (Vehicle != null)
                {
                    updatedForCurrentTrip = true;
                    // Readings are limited to the current trip and sorted by time, so the first
                    // and last give the range for this trip rather than for the whole day.
                    var logs = _vehicleGatewayDataService.GetAllEngineReadings(Vehicle)
                                                         ?.Where(reading => reading.Timestamp >= currentTrip.StartDateTime)
                                                         ?.OrderBy(reading => reading.Timestamp);
                    if (logs != null && logs.Any())
                    {
                        var first = logs.FirstOrDefault();
                        decimal? firstOdometer = first?.GetValidOdometer(true);
                        // Missing engine hours show as 0, while a missing odometer stays null and
                        // prints as an empty string in the range.
                        decimal firstEngineHours = first?.TotalEngineHours ?? 0;
                        var last = logs.LastOrDefault();
                        decimal? lastOdometer = last?.GetValidOdometer(true);
                        decimal lastEngineHours = last?.TotalEngineHours ?? 0;

                        OdometerRange = $"{firstOdometer} - {lastOdometer}";
                        MilesToday = lastOdometer - firstOdometer;
                        EngineHours = $"{firstEngineHours} - {lastEngineHours}";
                    }
                    else
                    {
                        // A known vehicle without readings clears the values so figures from
                        // another day are not shown next to it.
                        OdometerRange = null;
                        MilesToday = null;
                        EngineHours = null;
                    }
                }
            }
            return updatedForCurrentTrip;
        }

        /// <summary>
        /// Picks the engine odometer, then the derived odometer, then the last known gateway
        /// reading for the entry's asset and time. A null log or no usable value yields 0.
        /// </summary>
        private decimal? GetOdometer(IDriverLogEntry log)
        {
            if (log == null)
            {
                return 0m;
            }
            if (log?.EngineOdometer > 0)
            {
                return log.EngineOdometer;
            }
            if (log?.DerivedOdometer > 0)
            {
                return log.DerivedOdometer;
            }

            // An entry without AssetId asks the gateway about asset 0.
            var lastEngineReading = _vehicleGatewayDataService.GetLastKnownEngineReading(log.AssetId.GetValueOrDefault(), log.EventOccurredOn);
            if(lastEngineReading?.EngineOdometer > 0)
            {
                return lastEngineReading.EngineOdometer;
            }
            
            return lastEngineReading?.DerivedOdometer ?? 0m;
        }

        /// <summary>
        /// Uses the entry's engine hours when positive, otherwise the gateway's last known reading
        /// for its asset and time. A null log gives 0 but a missing reading gives null, which
        /// prints as an empty side of the range, such as "0 - " when no reading exists.
        /// </summary>
        private decimal? GetEngineHours(IDriverLogEntry log)
        {
            if (log == null)
            {
                return 0m;
            }
            if (log?.TotalEngineHours > 0)
            {
                return log.TotalEngineHours;
            }

            var lastEngineReading = _vehicleGatewayDataService.GetLastKnownEngineReading(log.AssetId.GetValueOrDefault(), log.EventOccurredOn);
            if (lastEngineReading == null)
            {
                return null;
            }
            return lastEngineReading.TotalEngineHours;
        }

        /// <summary>
        /// Collects trailer names from the day's log entries and from vehicle history records that
        /// overlap the window. A record overlaps when it starts before stop and is open-ended or
        /// ends at or after start.
        /// </summary>
        private async Task RefreshTrailerDataAsync(IEnumerable<IDriverLogEntry> selectedDayLogEntries, DateTimeOffset start, DateTimeOffset stop)
        {
            var allTrailers = new List<string>();
            allTrailers.AddRange(selectedDayLogEntries?.Select(log => log.TrailerName) ?? Enumerable.Empty<string>());

            var vehiclesForSelectedDay = await _vehicleHistoryService.GetDriverLogVehicles();
            vehiclesForSelectedDay = vehiclesForSelectedDay?.Where(entry => entry.StartDateTime < stop && (!entry.EndDateTime.HasValue || entry.EndDateTime >= start));

            allTrailers.AddRange(vehiclesForSelectedDay?.Select(entry => entry.TrailerName) ?? Enumerable.Empty<string>());

            // Empty names are dropped and repeats merged, so "T1", "", "T1" and "T7" produce "T1,
            // T7".
            var distinctTrailers = allTrailers.Where(trailer => !string.IsNullOrEmpty(trailer)).Distinct();
            Trailers = string.Join(", ", distinctTrailers);
        }

        /// <summary>
        /// Describes the current position, preferring the vehicle gateway location and falling back
        /// to the device. Any position older than MaxLocationAge is ignored, and the localized
        /// "unavailable" text is returned when no fresh position or description exists.
        /// </summary>
        private async System.Threading.Tasks.Task<string> GetCurrentLocationDescription()
        {
            decimal? deviceLatitude = null;
            decimal? deviceLongitude = null;

            IHosVehicleLocation vehicle = null;
            if (_vehicleContextService.CurrentVehicle != null)
            {
                vehicle = _vehicleGatewayDataService.GetLastKnownLocation(_vehicleContextService.CurrentVehicle.Id);
                if (vehicle != null)
                {
                    deviceLatitude = vehicle.Latitude;
                    deviceLongitude = vehicle.Longitude;
                }
            }

            // A stale vehicle location is replaced: for a vehicle fix seven minutes old and a
            // phone fix two minutes old, the phone coordinates are used.
            if (vehicle == null || DateTimeOffset.Now - vehicle.Timestamp > MaxLocationAge)
            {
                var location = await _geolocationService.GetLastKnownLocationAsync(); //fast
                if (location == null || DateTimeOffset.Now - location.Timestamp > MaxLocationAge)
                {
                    // A new fix is requested only when no cached device location exists or it is
                    // too old, with medium accuracy and a five second timeout.
                    location = await _geolocationService.GetLocationAsync(new GeolocationRequest
                    {
                        DesiredAccuracy = GeolocationAccuracy.Medium,
                        Timeout = TimeSpan.FromSeconds(5)
                    });
                }

                // With a null location the lifted comparison is false, so the coordinates are
                // cleared, including any stale vehicle coordinates set above.
                if (DateTimeOffset.Now - location?.Timestamp < MaxLocationAge)
                {
                    deviceLatitude = (decimal)location.Latitude;
                    deviceLongitude = (decimal)location.Longitude;
                }
                else
                {
                    deviceLatitude = null;
                    deviceLongitude = null;
                }
            }            

            if (deviceLatitude.HasValue && deviceLongitude.HasValue)
            {
                // The description service's null result also maps to the "unavailable" text.
                return await _locationDescriptionService.GetFormattedLocationDescription((double)deviceLatitude.Value, (double)deviceLongitude.Value) ?? Strings.InspectionMode_LocationUnavailable;
            }
            return Strings.InspectionMode_LocationUnavailable;
        }

        /// <summary>
        /// Opens the FMCSA submission page, passing the delivery method through the initializer
        /// before the page is shown.
        /// </summary>
        async void Submit_Logs_to_FMCSA(bool viaEmail)
        {
            await Navigator.PushAsync<SubmitFmcsaLogsViewModel>(vm =>
            {
                vm.ViaEmail = viaEmail;
            }, true);
        }

        /// <summary>
        /// Requests the inspection history of the current vehicle's core asset, passing CurrentDate
        /// and a point WeekDurationDays days before now from the current rule set; without a
        /// current vehicle nothing happens.
        /// </summary>
        private void Asset_Inspections()
        {
            if (_vehicleContextService?.CurrentVehicle is not null)
            {
                var rules = _hosRulesService.GetCurrentRuleSet();
                _inspectionService.RequestAssetInspectionHistoryDialog(_vehicleContextService?.CurrentVehicle?.CoreAssetId,
                                                                       CurrentDate,
                                                                       DateTimeOffset.Now.AddDays(-1 * rules.WeekDurationDays));
            }
        }
    }
}
