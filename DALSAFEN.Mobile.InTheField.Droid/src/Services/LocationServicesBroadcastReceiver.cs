/*
 * Listens for Android location mode broadcasts and for permission changes reported through
 * OnPermissionsChanged, raising LocationModeChanged for either. StartListening and StopListening
 * toggle registration with the application context, and each does nothing when already in that
 * state.
 */
using System;
using Android.Content;
using Android.Locations;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    public class LocationServicesBroadcastReceiver : BroadcastReceiver, ILocationModeChangeListener
    {
        public event EventHandler LocationModeChanged;

        /// <summary>
        /// Static so the static OnPermissionsChanged reaches every receiver built; each constructor
        /// adds a handler that raises its own instance's event.
        /// </summary>
        private static Action PermissionsChanged;

        public bool LocationServiceIsAvailable
        {
            get
            {
                return Plugin.Geolocator.CrossGeolocator.IsSupported && Plugin.Geolocator.CrossGeolocator.Current.IsGeolocationAvailable && Plugin.Geolocator.CrossGeolocator.Current.IsGeolocationEnabled;
            }
        }

        /// <summary>
        /// Always false, so LogStatus reports services as Inaccessible whenever no location
        /// permission is held.
        /// </summary>
        public bool CanDetectLocationServiceWithoutPermission => false;

        private bool _isRegistered;

        public LocationServicesBroadcastReceiver()
        {
            PermissionsChanged += () => { LocationModeChanged?.Invoke(this, new EventArgs()); };
        }

        public override void OnReceive(Context context, Intent intent)
        {
            Log.Info($"LocationServicesBroadcastReceiver update: LocationServiceIsAvailable is {LocationServiceIsAvailable}");
            // Other broadcast actions produce only the log line above.
            if (intent.Action == LocationManager.ModeChangedAction)
            {
                LocationModeChanged?.Invoke(this, new EventArgs());
            }
        }

        public void StartListening()
        {
            if (!_isRegistered)
            {
                Android.App.Application.Context.RegisterReceiver(this, new IntentFilter(LocationManager.ModeChangedAction));
                _isRegistered = true;
            }
        }

        public void StopListening()
        {
            if (_isRegistered)
            {
                Android.App.Application.Context.UnregisterReceiver(this);
                _isRegistered = false;
            }
        }

        internal static void OnPermissionsChanged()
        {
            PermissionsChanged?.Invoke();
        }
    }
}
