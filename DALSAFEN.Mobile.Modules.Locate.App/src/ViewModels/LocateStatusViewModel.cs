using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Locate.App.Services;
using DALSAFEN.Mobile.Modules.Locate.App.States;
using DALSAFEN.Mobile.Modules.Locate.App.Views;
using DALSAFEN.Mobile.Modules.Locate.Common;
using DALSAFEN.Mobile.Modules.Locate.Common.Models;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Essentials;

namespace DALSAFEN.Mobile.Modules.Locate.App.ViewModels
{
    /// <summary>
    /// The locate status screen: the device's enrollment code and pairing from the server, the
    /// location permission and service state, the last known position, and (debug builds) the
    /// tracking settings and the local queue of device statuses.
    /// </summary>
    public class LocateStatusViewModel : BaseViewModel, IViewModelFor<LocateStatusView>
    {
        private readonly IStateMachine _stateMachine;
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IEnrollmentCodeService _enrollmentCodeService;
        private readonly IEnrollmentPairStatusService _enrollmentPairStatusService;
        private readonly ILocationSourceService _locationSourceService;
        private readonly IDeviceStatusQueueService _deviceStatusQueueService;
        private readonly IPermissionManager _permissionManager;
        private readonly ILocationModeChangeListener _locationModeChangeListener;

        public LocateStatusViewModel(IStateMachine stateMachine,
            ISecurityContextAccessor securityContextAccessor,
            IEnrollmentCodeService enrollmentCodeService,
            IEnrollmentPairStatusService enrollmentPairStatusService,
            ILocationSourceService locationSourceService,
            IDeviceStatusQueueService deviceStatusQueueService,
            IPermissionManager permissionManager,
            ILocationModeChangeListener locationModeChangeListener)
        {
            _stateMachine = stateMachine;
            _securityContextAccessor = securityContextAccessor;
            _enrollmentCodeService = enrollmentCodeService;
            _enrollmentPairStatusService = enrollmentPairStatusService;
            _locationSourceService = locationSourceService;
            _deviceStatusQueueService = deviceStatusQueueService;
            _permissionManager = permissionManager;
            _locationModeChangeListener = locationModeChangeListener;

            Title = LocateModule.DefaultTitle;
            SendLogsCommand = new LoggingCommand(async () => await SendLogs(), "User tapped send logs", this);
            NavigateHomeCommand = new LoggingCommand(async () => await _stateMachine.TransitionToRootMenuAsync(), "Navigating away from Locate", this);
            RefreshEnrollmentStatusCommand = new LoggingCommand(async () => await RefreshEnrollmentStatus(), "User refreshed the pairing status", this);
            ShowTipsCommand = new LoggingCommand(async () => await _stateMachine.TransitionToAsync<LocateTipsState>(), "User opened the locate tips", this);
            UpdateTrackingSettingsCommand = new LoggingCommand(UpdateTrackingSettings, "User updated the tracking settings", this);
            RefreshDataCommand = new LoggingCommand(async () => await RefreshLocationHistory(), "User viewed the local cache", this);
#if DEBUG
            ShowDebug = true;
#endif
        }

        public ICommand SendLogsCommand { get; }
        public ICommand NavigateHomeCommand { get; }
        public ICommand RefreshEnrollmentStatusCommand { get; }
        public ICommand ShowTipsCommand { get; }
        public ICommand UpdateTrackingSettingsCommand { get; }
        public ICommand RefreshDataCommand { get; }

        public string EnrollmentCode
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public bool IsPaired
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool IsUpdatingPairedStatus
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool IsSendingLogs
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public string LocationPermission
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string LocationServiceState
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// An iOS setting; left empty (and hidden) on Android.
        /// </summary>
        public string BackgroundRefreshPermission
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public ILocation LastKnownLocation
        {
            get => GetValue<ILocation>();
            set => SetValue(value);
        }

        public bool ShowDebug
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public double TrackingFrequency_Seconds
        {
            get => GetValue<double>();
            set => SetValue(value);
        }

        public double ExpectedAccuracyInFeet
        {
            get => GetValue<double>();
            set => SetValue(value);
        }

        public IEnumerable<IDeviceStatus> LocationHistory
        {
            get => GetValue<IEnumerable<IDeviceStatus>>();
            set => SetValue(value);
        }

        /// <summary>
        /// Location is collected for users with the locate scope: the screen says so.
        /// </summary>
        public bool IsRequired
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public async Task RefreshAsync()
        {
            IsLoading = true;
            try
            {
                IsRequired = _securityContextAccessor?.User?.MobileGroupScopes?.Contains("locate:module") ?? false;
                EnrollmentCode = (await _enrollmentCodeService.GetEnrollmentCodeAsync())?.ShortCode;
                IsPaired = (await _enrollmentPairStatusService.GetOrRefreshEnrollmentPairStatusAsync())?.PairedStatus ?? false;
                LocationPermission = (await _permissionManager.CheckStatusAsync<Permissions.LocationAlways>()).ToString();
                LocationServiceState = _locationModeChangeListener == null ? Constants.Service_Unknown
                    : _locationModeChangeListener.LocationServiceIsAvailable ? Constants.Service_Enabled : Constants.Service_Disabled;
                LastKnownLocation = await _locationSourceService.GetLastLocation();
                if (_locationSourceService is XamarinEssentialsLocationSourceService source)
                {
                    TrackingFrequency_Seconds = source.MaximumExpectedLocationAge_InSeconds;
                    ExpectedAccuracyInFeet = source.ExpectedAccuracyInFeet;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async Task RefreshEnrollmentStatus()
        {
            IsUpdatingPairedStatus = true;
            try
            {
                IsPaired = (await _enrollmentPairStatusService.RefreshEnrollmentPairStatusAsync())?.PairedStatus ?? false;
            }
            finally
            {
                IsUpdatingPairedStatus = false;
            }
        }

        private void UpdateTrackingSettings()
        {
            if (_locationSourceService is XamarinEssentialsLocationSourceService source)
            {
                source.MaximumExpectedLocationAge_InSeconds = TrackingFrequency_Seconds;
                source.ExpectedAccuracyInFeet = ExpectedAccuracyInFeet;
            }
        }

        private async Task RefreshLocationHistory()
        {
            LocationHistory = (await _deviceStatusQueueService.GetQueuedStatusList())?.ToList();
        }

        private async Task SendLogs()
        {
            IsSendingLogs = true;
            try
            {
                await Navigator.PushAsync<SendLogsPopupViewModel>();
            }
            finally
            {
                IsSendingLogs = false;
            }
        }
    }
}
