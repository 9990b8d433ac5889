/*
 * Makes sure the app has always-on location permission and that device location services are on,
 * sending the user to system settings when either is missing. RequestLocationPermissionAsNeeded
 * first checks LocationAlways and requests it on the main thread if needed. If it is still
 * refused, the method shows an alert, opens the app's permission screen and awaits the environment
 * manager. Next, if location services are unavailable but some location permission is granted, it
 * alerts, opens location settings and awaits leaving and then returning to the foreground.
 * CheckLocationPermissionStatusAsync reports only the LocationAlways status.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using DALSAFEN.Shared.Mobile.Framework.Common;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.XamarinForms.Common;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    class AndroidLocationPermissionManager : ILocationPermissionsManager
    {
        readonly IPermissionManager _permissionManager;
        readonly IPopUpService _popUpService;
        readonly IPlatformServices _platformServices;
        readonly ILocationModeChangeListener _locationModeChangeListener;
        readonly IDalsafenEnvironmentManager _dalsafenEnvironmentManager;

        public AndroidLocationPermissionManager(IPermissionManager permissionManager, IPopUpService popUpService,
            IPlatformServices platformServices, ILocationModeChangeListener locationModeChangeListener,
            IDalsafenEnvironmentManager dalsafenEnvironmentManager)
        {
            _permissionManager = permissionManager;
            _popUpService = popUpService;
            _platformServices = platformServices;
            _locationModeChangeListener = locationModeChangeListener;
            _dalsafenEnvironmentManager = dalsafenEnvironmentManager;
        }
        
        public async Task RequestLocationPermissionAsNeeded()
        {
            var alwaysPermission = await _permissionManager.CheckStatusAsync<Permissions.LocationAlways>();

            if (alwaysPermission != PermissionStatus.Granted)
            {
                // The request runs through the main-thread dispatcher, and the lambda writes the
                // outer alwaysPermission so the later checks see the request's result.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    alwaysPermission = await _permissionManager.RequestAsync<Permissions.LocationAlways>();
                });

                var alertMessage = "In the Field requires location access permission to function properly. ";
                // From Android 10 (API Q) the message asks for the "Always" and "Precise Location"
                // settings; older versions get the shorter text.
                if ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.Q)
                {
                    alertMessage = "In the Field requires location access permissions to be set to \"Always\" and \"Precise Location\" enabled to function properly. ";
                }

                if (alwaysPermission != PermissionStatus.Granted)
                {
                    await _popUpService?.DisplayAlert("Location Permissions",
                        $"{alertMessage}Open settings to change permissions now.", "OK");
                    // After the alert closes, the permission screen is opened and
                    // DelayUntilLeavesForeground is awaited with 10000 seconds.
                    _platformServices.OpenAppPermissions();
                    await _dalsafenEnvironmentManager.DelayUntilLeavesForeground(System.TimeSpan.FromSeconds(10000));
                }
            }

            // Check for location availability

            // If location is not enabled, ask user to turn it on in the settings.
            if (!_locationModeChangeListener.LocationServiceIsAvailable &&
                (alwaysPermission == PermissionStatus.Granted ||
                 await _permissionManager.CheckStatusAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted))
            {
                // Reached only when location services are off yet LocationAlways or
                // LocationWhenInUse is granted; because || short-circuits, the when-in-use check
                // runs only if always was not granted.
                await _popUpService.DisplayAlert("Location Services disabled",
                    "In The Field needs to access to your location to function properly", "OK");
                await _platformServices?.OpenLocationServiceSettingsAsync();

                // Delay until leaves foreground
                await _dalsafenEnvironmentManager.DelayUntilLeavesForeground(System.TimeSpan.FromSeconds(10000));

                // Delay until return to foreground
                await _dalsafenEnvironmentManager.DelayUntilReturnToForeground(System.TimeSpan.FromSeconds(10000));
            }
        }

        public async Task<bool> CheckLocationPermissionStatusAsync()
        {
            var alwaysPermission = await _permissionManager.CheckStatusAsync<Permissions.LocationAlways>();

            return (alwaysPermission == PermissionStatus.Granted);
        }
    }
}
