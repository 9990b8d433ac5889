/*
 * Turns location fixes and location-permission state into queued uploads while recording. Start
 * hooks the new-location, location-mode and energy-saver events and arms a one-minute timer; Stop
 * undoes each of these. Each new fix is built into a device status and queued through the device
 * status queue. Each timer tick or mode change queues whether the location service is available
 * and whether always-on location permission is granted, but nothing is queued while that
 * permission status is Unknown. The _isRecording flag gates Start, Stop, both event handlers and
 * the state refresh.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using DALSAFEN.Mobile.Modules.Locate.Common.Builders;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Business.Services 
{
    /// <summary>
    /// Records positions and location service state while _isRecording is true, that is between
    /// Start and Stop.
    /// </summary>
    public class DeviceStatusRecordingService : IDeviceStatusRecordingService
    {

        /// <summary>
        /// The handlers and the state refresh check this, so work arriving after Stop is dropped.
        /// </summary>
        private bool _isRecording;
        /// <summary>
        /// Created disabled in the constructor (a due time of -1 ms means no tick); Start and Stop
        /// switch it on and off through Change.
        /// </summary>
        private Timer _autoRefreshLocationState;
        private static readonly TimeSpan ServiceStatusCheckInterval = TimeSpan.FromMinutes(1);

        private ILocationSourceService _locationService;
        private IDeviceStatusBuilderFactory _deviceStatusBuilderFactory;
        private IDeviceStatusQueueService _statusQueueService;
        private ILocationServiceStatusQueueService _locationServiceStatusQueueService;
        private ILocationModeChangeListener _locationModeChangeListener;
        private IHealthCheckService _healthCheckService;
        private IPopUpService _popUpService;
        private IDeviceInfoAccessor _deviceInfoAccessor;

        public DeviceStatusRecordingService(ILocationSourceService locationService,
                                            ILocationModeChangeListener locationModeChangeListener,
                                            IDeviceStatusBuilderFactory deviceStatusBuilderFactory,
                                            IDeviceStatusQueueService statusQueueService,
                                            ILocationServiceStatusQueueService locationServiceStatusQueueService,
                                            IHealthCheckService healthCheckService,
                                            IPopUpService popUpService,
                                            IDeviceInfoAccessor deviceInfoAccessor)
        {
            _locationService = locationService;
            _locationModeChangeListener = locationModeChangeListener;
            _deviceStatusBuilderFactory = deviceStatusBuilderFactory;
            _statusQueueService = statusQueueService;
            _locationServiceStatusQueueService = locationServiceStatusQueueService;
            _healthCheckService = healthCheckService;
            _popUpService = popUpService;
            _deviceInfoAccessor = deviceInfoAccessor;

            // The async lambda is async void for TimerCallback, so the timer neither waits for it
            // nor sees its exceptions, and the catch keeps exceptions from escaping. The
            // Task.Delay only lengthens this callback; the next tick still fires on the one-minute
            // period.
            _autoRefreshLocationState = new Timer(async ignoredState =>
            {
                try
                {
                    await RefreshLocationState();

                    await Task.Delay(ServiceStatusCheckInterval);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }, null, TimeSpan.FromMilliseconds(-1), ServiceStatusCheckInterval);
        }

        /// <summary>
        /// Does nothing when already recording. It hooks the handlers and starts what Stop stops:
        /// the location source, the location-mode listener, the state timer (first check at once)
        /// and the power-saving warning.
        /// </summary>
        public void Start()
        {
            if (!_isRecording)
            {
                _isRecording = true;

                _locationService.NewLocationAvailable += Service_NewLocationAvailable;
                _locationModeChangeListener.LocationModeChanged += LocationModeChanged;
                _locationModeChangeListener.StartListening();
                // Not awaited, like StopAsync in Stop.
                _locationService.StartAsync();

                _autoRefreshLocationState.Change(TimeSpan.Zero, ServiceStatusCheckInterval);

                _deviceInfoAccessor.EnergySaverStatusChanged += WarnUserIfInPowerSavingMode;
                // Checked once here, so a device already in power-saving mode is warned at start,
                // not only when the status changes.
                WarnUserIfInPowerSavingMode();
            }
        }

        /// <summary>
        /// Does nothing when not recording. A timer callback already running may finish after this,
        /// but RefreshLocationState rechecks _isRecording. StopAsync is not awaited.
        /// </summary>
        public void Stop()
        {
            if (_isRecording)
            {
                _isRecording = false;

                _locationService.NewLocationAvailable -= Service_NewLocationAvailable;
                _locationModeChangeListener.LocationModeChanged -= LocationModeChanged;
                _locationModeChangeListener.StopListening();
                _locationService.StopAsync();

                // The -1 ms due time disables the timer; the period passed here has no effect
                // while it is disabled.
                _autoRefreshLocationState.Change(TimeSpan.FromMilliseconds(-1), ServiceStatusCheckInterval);

                _deviceInfoAccessor.EnergySaverStatusChanged -= WarnUserIfInPowerSavingMode;
            }
        }

        private void LocationModeChanged(object sender, EventArgs e)
        {
            // Not awaited. RefreshLocationState catches every exception itself, so the discarded
            // task does not fault.
            RefreshLocationState();
        }

        private void Service_NewLocationAvailable(Shared.Mobile.Framework.Common.Models.ILocation newLocation)
        {
            // Rechecked because a fix can still arrive around the time Stop runs.
            if (_isRecording)
            {
                var status = _deviceStatusBuilderFactory.GetBuilder()
                                                        .WithLocation(newLocation)
                                                        .ToDeviceStatus();

                // The save is not awaited, so this handler returns before the status is stored,
                // and a save failure is not seen here.
                _statusQueueService.EnqueueStatusForUpload(status);
            }
        }

        private async Task RefreshLocationState()
        {
            try
            {
                if (_isRecording)
                {
                    // Only checks the LocationAlways status; it does not request the permission.
                    PermissionStatus permissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();

                    // do not send a beacon for events while access is being requested - it will cause issues in v5 if a dialoge
                    // continues to be shown after events have been cache and expire
                    if (permissionStatus != PermissionStatus.Unknown)
                    {
                        // Example: with the location service on and the permission Denied, (true,
                        // false) is queued.
                        await _locationServiceStatusQueueService.EnqueueLocationServiceStatusForUpload(_locationModeChangeListener.LocationServiceIsAvailable,
                                                                                                        permissionStatus == PermissionStatus.Granted);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
        private void WarnUserIfInPowerSavingMode()
        {
            // Only a true value warns; false or null shows nothing.
            if (_deviceInfoAccessor.IsEnergySaverOn == true)
            {
                // No alert is shown if no pop-up service was supplied.
                _popUpService?.DisplayAlert("Locate", "Your device is in power saving mode and may not track your location as expected", "OK");
            }
        }
    }
}
