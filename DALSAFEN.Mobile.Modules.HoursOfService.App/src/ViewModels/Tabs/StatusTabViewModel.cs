using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Popups;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Tabs;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs
{
    /// <summary>
    /// Tab with the driver's duty status, the remaining driving, shift, cycle and break times,
    /// the current violations, and the ways into roadside inspection, shipping documents, the
    /// co-driver, the logging exemption and the duty exceptions.
    /// </summary>
    internal class StatusTabViewModel : BaseViewModel, IViewModelFor<StatusTabView>, ITabViewModel
    {
        private readonly IDriverLogService _driverLogService;
        private readonly IDutyStatusMonitoringService _dutyStatusMonitoringService;
        private readonly IViolationsService _violationsService;
        private readonly IDriverContextService _driverContextService;
        private readonly IVehicleContextService _vehicleContextService;
        private readonly ILoggingExemptionViolationService _loggingExemptionViolationService;
        private readonly Timer _refreshTimer;
        private readonly SemaphoreSlim _refreshing = new SemaphoreSlim(1, 1);

        private readonly WeakEventManager _homeMenuPressedEventManager = new WeakEventManager();

        public event EventHandler HomeMenuPressed
        {
            add => _homeMenuPressedEventManager?.AddEventHandler(value, nameof(HomeMenuPressed));
            remove => _homeMenuPressedEventManager?.RemoveEventHandler(value, nameof(HomeMenuPressed));
        }

        /// <summary>
        /// How often the remaining times are worked out again while the tab is shown.
        /// </summary>
        public TimeSpan RefreshInterval { get; set; } = TimeSpan.FromMinutes(1);

        public bool IsActive
        {
            get => GetValue<bool>();
            set
            {
                SetValue(value);
                if (!value)
                    StopRefreshing();
            }
        }

        public HosOperatorDutyStatus CurrentDutyStatus
        {
            get => GetValue<HosOperatorDutyStatus>();
            set => SetValue(value, additionalPropertyInvalidations: nameof(CurrentDutyStatusText));
        }

        public string CurrentDutyStatusText =>
            _statusStringMapping.TryGetValue(CurrentDutyStatus, out var text) ? text : string.Empty;

        public DateTimeOffset DutyStatusUpdateTime
        {
            get => GetValue<DateTimeOffset>();
            set => SetValue(value);
        }

        public bool UserCanOverrideStatus
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public Countdown DrivingTimer
        {
            get => GetValue<Countdown>();
            set => SetValue(value);
        }

        public Countdown ShiftTimer
        {
            get => GetValue<Countdown>();
            set => SetValue(value);
        }

        public Countdown CycleTimer
        {
            get => GetValue<Countdown>();
            set => SetValue(value);
        }

        public Countdown RestRequiredTimer
        {
            get => GetValue<Countdown>();
            set => SetValue(value);
        }

        public IEnumerable<ViolationMessage> Violations
        {
            get => GetValue<IEnumerable<ViolationMessage>>();
            set => SetValue(value);
        }

        public bool HasActiveExceptions
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// Distance left under the 150 air-mile logging exemption; null when it is not claimed.
        /// </summary>
        public double? AirMileDistanceRemaining
        {
            get => GetValue<double?>();
            set => SetValue(value, additionalPropertyInvalidations: nameof(IsAirMileExemptionActive));
        }

        public double AirMileMaxDistance
        {
            get => GetValue<double>();
            set => SetValue(value);
        }

        public bool IsAirMileExemptionActive => AirMileDistanceRemaining != null;

        public bool HasCoDriver => _driverContextService?.CurrentCoDriver != null;
        public string CurrentVehicleName => _vehicleContextService?.CurrentVehicle?.Name;
        public string CurrentTrailerName => _vehicleContextService?.CurrentTrailer?.Name;

        public ICommand RequestOffDutyCommand { get; set; }
        public ICommand RequestSleeperBerthDutyCommand { get; set; }
        public ICommand RequestOnDutyCommand { get; set; }
        public ICommand ViewInspectionModeCommand { get; set; }
        public ICommand ViewShippingDocumentsCommand { get; set; }
        public ICommand AddCoDriverCommand { get; set; }
        public ICommand SelectLoggingExemptionCommand { get; set; }
        public ICommand ClaimExceptionCommand { get; set; }
        public ICommand ViewClaimedExceptionsCommand { get; set; }

        internal Dictionary<HosOperatorDutyStatus, string> _statusStringMapping
            = new Dictionary<HosOperatorDutyStatus, string>
            {
                {HosOperatorDutyStatus.Driving, Strings.StatusView_Status_Driving},
                {HosOperatorDutyStatus.OffDuty, Strings.StatusView_Status_OffDuty},
                {HosOperatorDutyStatus.OnDuty, Strings.StatusView_Status_OnDuty},
                {HosOperatorDutyStatus.SleeperBerth, Strings.StatusView_Status_SleeperBerth},
            };

        public StatusTabViewModel(IDriverLogService driverLogService,
            IDutyStatusMonitoringService dutyStatusMonitoringService,
            IViolationsService violationsService,
            IDriverContextService driverContextService,
            IVehicleContextService vehicleContextService,
            ILoggingExemptionViolationService loggingExemptionViolationService)
        {
            _driverLogService = driverLogService;
            _dutyStatusMonitoringService = dutyStatusMonitoringService;
            _violationsService = violationsService;
            _driverContextService = driverContextService;
            _vehicleContextService = vehicleContextService;
            _loggingExemptionViolationService = loggingExemptionViolationService;
            _refreshTimer = new Timer(_ => _ = RefreshAsync(), null, Timeout.Infinite, Timeout.Infinite);

            RequestOffDutyCommand = new LoggingCommand(() => RequestChangeDutyStatus(HosOperatorDutyStatus.OffDuty),
                "Driver requested to switch to off duty", this);
            RequestSleeperBerthDutyCommand = new LoggingCommand(() => RequestChangeDutyStatus(HosOperatorDutyStatus.SleeperBerth),
                "Driver requested to switch to sleeper berth duty", this);
            RequestOnDutyCommand = new LoggingCommand(() => RequestChangeDutyStatus(HosOperatorDutyStatus.OnDuty),
                "Driver requested to switch to on duty", this);
            ViewInspectionModeCommand = new LoggingCommand(async () => await Navigator.PushAsync<InspectionModeViewModel>(), "User requested inspection mode", this);
            ViewShippingDocumentsCommand = new LoggingCommand(async () => await Navigator.PushAsync<ShippingDocumentsListViewModel>(), "User requested shipping documents", this);
            AddCoDriverCommand = new LoggingCommand(async () => await Navigator.PushAsync<AddCoDriverLoginViewModel>(), "User requested to add a co-driver", this);
            SelectLoggingExemptionCommand = new LoggingCommand(async () => await Navigator.PushAsync<SelectLoggingExemptionViewModel>(), "User requested logging exemption", this);
            ClaimExceptionCommand = new LoggingCommand(async () => await Navigator.PushAsync<ClaimExceptionViewModel>(), "User requested to claim an exception", this);
            ViewClaimedExceptionsCommand = new LoggingCommand(async () => await Navigator.PushAsync<ClaimedExemptionsExplainerViewModel>(), "User requested claimed exceptions", this);
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();

            _driverLogService.EntryAdded -= EntryAdded;
            _driverLogService.EntryAdded += EntryAdded;

            await RefreshAsync();

            _refreshTimer.Change(RefreshInterval, RefreshInterval);
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            StopRefreshing();
        }

        private void StopRefreshing()
        {
            _driverLogService.EntryAdded -= EntryAdded;
            _refreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// A duty status change counts once the log service has recorded it (the remaining times
        /// are worked out from the log).
        /// </summary>
        private async void EntryAdded(object sender, IDriverLogEntry e)
        {
            await RefreshAsync();
        }

        /// <summary>
        /// Works out status, remaining times, violations and the air-mile distance again. A
        /// refresh that starts while another runs waits for it (the log may have changed since).
        /// </summary>
        public async Task RefreshAsync()
        {
            await _refreshing.WaitAsync();

            try
            {
                CurrentDutyStatus = _dutyStatusMonitoringService.CurrentOperatorStatus;
                DutyStatusUpdateTime = _dutyStatusMonitoringService.DutyStatusUpdateTimeUtc;
                UserCanOverrideStatus = _dutyStatusMonitoringService.UserCanOverrideStatus;

                var status = await _driverLogService.CalculateDriverStatus();
                DrivingTimer = status?.DrivingTimer;
                ShiftTimer = status?.ShiftTimer;
                CycleTimer = status?.CycleTimer;
                RestRequiredTimer = status?.RestRequiredTimer;
                HasActiveExceptions = status?.ActiveExceptions?.Any() == true;

                Violations = (await _violationsService.CalculateViolationsMessages())?.ToList();

                var loggingExemption = await _driverLogService.GetCurrentLoggingExemptionAsync();
                if (loggingExemption == HosLoggingExemption.AirMile150)
                {
                    var distance = await _loggingExemptionViolationService.ValidateDistanceLimit(loggingExemption);
                    AirMileMaxDistance = distance?.MaxDistance ?? 0;
                    AirMileDistanceRemaining = distance?.DistanceRemaining;
                }
                else
                {
                    AirMileDistanceRemaining = null;
                }

                OnPropertyChanged(nameof(HasCoDriver));
                OnPropertyChanged(nameof(CurrentVehicleName));
                OnPropertyChanged(nameof(CurrentTrailerName));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                _refreshing.Release();
            }
        }

        private void RequestChangeDutyStatus(HosOperatorDutyStatus newStatus)
        {
            // Refused while the vehicle is moving; the status on screen then stays as it was.
            if (!_dutyStatusMonitoringService.TrySetOperatorStatus(newStatus))
            {
                Log.Warning($"StatusTabViewModel - Unable to change duty status to {newStatus} while the vehicle is moving");
            }
        }

        /// <summary>
        /// Back on this tab raises HomeMenuPressed instead of popping the page.
        /// </summary>
        protected override void NavigateBack(object args)
        {
            _homeMenuPressedEventManager
                ?.HandleEvent(this, new EventArgs(), nameof(HomeMenuPressed));
        }

        public void TabAdded()
        {
        }

        public void TabRemoved()
        {
            StopRefreshing();
        }
    }
}
