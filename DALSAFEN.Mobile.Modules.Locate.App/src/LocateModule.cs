/*
 * Decides whether the device should record its location, and starts or stops recording when that
 * decision changes. Tracking needs three things at once: the signed-in user's scopes contain
 * ScopeName, the last known enrollment pair status is true, and the privacy policy has been
 * accepted locally. Init resolves the services and subscribes to session, pairing and policy
 * change events. Each of those events re-runs RefreshShouldTrackLocation, which raises
 * ShouldTrackLocationChanged only when the result flips. The tracking flag, both permission
 * services and the change event are static, so every instance shares them, and the permission
 * request only acts after Init has set those services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.XamarinForms.Interfaces;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Locate.App
{
    public class LocateModule : IModule, IShouldTrackLocation
    {
        public const string DefaultTitle = "Locate";

        /// <summary>
        /// Static, so every instance reports the same value; only RefreshShouldTrackLocation writes
        /// it, and it starts false, so tracking is off until a refresh finds all three conditions
        /// true.
        /// </summary>
        private static bool _shouldTrackLocation = false;
        /// <summary>
        /// Null until Init runs; RequestRequiredPermissions skips any service that is still null.
        /// </summary>
        private static ILocationPermissionsManager _locationPermissionsManager = null;
        private static INotificationPermissionService? _notificationPermissionService = null;

        private ISecurityContextAccessor _securityContextAccessor;
        private IEnrollmentPairStatusService _enrollmentPairStatusService;
        private IPrivacyPolicyService _privacyPolicyService;

        public string DisplayName => DefaultTitle;

        public string ScopeName => "locate:module";

        public Type DefaultState => typeof(States.LocateStatusState);

        public double Sequence => 100;

        public string UnauthorizedMessage => "This module is currently unavailable.";

        public string MarketingUrl => @"https://vendor.example/solutions/";

        public ImageSource Image => ImageSource.FromResource("DALSAFEN.Mobile.Modules.Locate.App.locate.png", GetType().Assembly);

        public bool ShouldTrackLocation => _shouldTrackLocation;

        /// <summary>
        /// Static backing event: the instance event below only forwards to it, so a handler added
        /// through any instance is raised by a refresh on any instance.
        /// </summary>
        private static event Action<bool>? _shouldTrackLocationChanged;

        public event Action<bool> ShouldTrackLocationChanged {
            add => _shouldTrackLocationChanged += value;
            remove => _shouldTrackLocationChanged -= value;
        }

        public IEnumerable<MenuItem> GetSubMenuItems() => Enumerable.Empty<MenuItem>();

#pragma warning disable CS1998 // Async method lacks 'await' operators and will run synchronously
        /// <summary>
        /// Asks for notification permission first, and only if it is not already granted, then lets
        /// the location manager ask for whatever it needs. A refusal is only logged; the method
        /// neither throws nor stops the location step.
        /// </summary>
        public async Task RequestRequiredPermissions()
        {
            if (_notificationPermissionService != null) {
                if (await _notificationPermissionService.CheckStatusAsync() != Xamarin.Essentials.PermissionStatus.Granted) {
                    Log.Info($"User has not granted LOCATE module the notification permision. Requesting now...");
                    var result = await _notificationPermissionService.RequestAsync();
                    if (result != Xamarin.Essentials.PermissionStatus.Granted) {
                        Log.Warning($"User has declined LOCATE module the notification permision.");
                    }
                } else {
                    Log.Info($"User has granted LOCATE module the notification permision");
                }
            }

            if (_locationPermissionsManager != null) {
                await _locationPermissionsManager.RequestLocationPermissionAsNeeded();
            }
        }
#pragma warning restore CS1998 // Async method lacks 'await' operators and will run synchronously

        public async Task Init(IDependencyContainer container)
        {
            _securityContextAccessor = container.GetInstance<ISecurityContextAccessor>();
            _enrollmentPairStatusService = container.GetInstance<IEnrollmentPairStatusService>();
            _privacyPolicyService = container.GetInstance<IPrivacyPolicyService>();
            _locationPermissionsManager = container.GetInstance<ILocationPermissionsManager>();
            _notificationPermissionService = container.GetInstance<INotificationPermissionService>();

            var locationRecordingService = container.GetInstance<IDeviceStatusRecordingService>();
            var assetEnrollmentService = container.GetInstance<IEnrollmentCodeService>();
            var tokenEnrollmentService = container.GetInstance<IRegisterPushNotificationTokenService>();
            var mqttMessageSummarySyncService = container.GetInstance<IMqttMessageStatsSyncService>();

            // Captured by the session handler so that a session change arriving while a
            // pair-status refresh is still awaited does not start a second refresh.
            var refreshingEnrollmentPairing = false;

            _enrollmentPairStatusService.EnrollmentPairStatusChanged += async () =>
            {
                await RefreshShouldTrackLocation();
            };

            _privacyPolicyService.PrivacyPolicyAcceptedUpdated += async (sender, e) =>
            {
                await RefreshShouldTrackLocation();
            };

            // On a session change, the pair status is refreshed first, then message stats are
            // uploaded if the session is active, and the tracking decision is recomputed last so
            // it sees the refreshed status.
            _securityContextAccessor.ActiveSessionChanged += async (sender, e) =>
            {
                if (_securityContextAccessor.IsValidSession() && !refreshingEnrollmentPairing)
                {
                    refreshingEnrollmentPairing = true;
                    await _enrollmentPairStatusService.RefreshEnrollmentPairStatusAsync();
                    refreshingEnrollmentPairing = false;
                }

                if (_securityContextAccessor.IsActiveSession())
                {
                    await mqttMessageSummarySyncService.UploadAsync();
                }

                await RefreshShouldTrackLocation();
            };

            // Subscribed before the first refresh below, so if that refresh already turns tracking
            // on, recording starts right away.
            ShouldTrackLocationChanged += async (shouldTrack) =>
            {
                if (shouldTrack)
                {
                    // Recording starts before the enrollment code and push token calls are
                    // awaited, so it does not wait on them.
                    locationRecordingService.Start();
                    await assetEnrollmentService.GetEnrollmentCodeAsync();
                    await tokenEnrollmentService.RegisterPushNotificationToken();
                }
                else
                {
                    locationRecordingService.Stop();
                }
            };

            tokenEnrollmentService.ListenForTokenUpdates();

            // Initial evaluation: because the flag starts false, the change event fires here only
            // if all three conditions already hold.
            await RefreshShouldTrackLocation();

            Log.Info($"Locate module initialized - ShouldTrackLocation = {ShouldTrackLocation}");
        }

        private async Task RefreshShouldTrackLocation()
        {
            // A missing user or scope list counts as not having the scope.
            var hasLocateScope = _securityContextAccessor?.User?.MobileGroupScopes?.Contains(ScopeName) ?? false;
            var isPairedWithAsset = _enrollmentPairStatusService?.GetLastKnownEnrollmentPairStatus() ?? false;
            var hasAcceptedPrivacyPolicy = await _privacyPolicyService?.HasAcceptedPrivacyPolicyLocal();

            // All three must be true; for example scope true, paired true and policy not accepted
            // gives false.
            var newShouldTrackLocation = hasLocateScope && isPairedWithAsset && hasAcceptedPrivacyPolicy;

            // Nothing is logged or raised when the result matches the current value, so repeated
            // triggers with the same outcome are no-ops.
            if (newShouldTrackLocation != ShouldTrackLocation)
            {
                if (!newShouldTrackLocation)
                {
                    // The message reports scope and pairing only; privacy policy acceptance is not
                    // included.
                    Log.Warning($"LocateModule | Stopped logging: User has locate scope: {hasLocateScope} " +
                        $"| Device is paired with asset: {isPairedWithAsset}");
                }
                else
                {
                    Log.Info($"LocateModule | Started tracking");
                }
                    
                // The field is set before the event is raised, so handlers that read
                // ShouldTrackLocation see the new value.
                _shouldTrackLocation = newShouldTrackLocation;
                _shouldTrackLocationChanged?.Invoke(ShouldTrackLocation);
            }
        }

        /// <summary>
        /// No work is done when the module is entered or exited.
        /// </summary>
        public Task OnEntering()
        {
            return Task.CompletedTask;
        }

        public Task OnExiting()
        {
            return Task.CompletedTask;
        }
    }
}
