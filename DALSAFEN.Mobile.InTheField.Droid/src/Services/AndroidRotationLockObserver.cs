/*
 * Watches for setting changes and, when the system auto-rotate setting flips, asks the running App
 * to refresh its orientation. The last seen state is read once at construction and compared on
 * each change callback, so notifications with no real change are ignored.
 */
using System;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using DALSAFEN.Mobile.InTheField.App;
using DALSAFEN.Mobile.InTheField.Droid;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    // https://stackoverflow.com/a/46168230/8894531
    class AndroidRotationLockObserver : ContentObserver
    {
        bool _autoRotateWasEnabled = false;

        public AndroidRotationLockObserver() : base(null)
        {
            _autoRotateWasEnabled = IsAutoRotateEnabled();
        }

        public override void OnChange(bool selfChange)
        {
            base.OnChange(selfChange);

            var autoRotateIsEnabled = IsAutoRotateEnabled();

            if (autoRotateIsEnabled != _autoRotateWasEnabled)
            {
                _autoRotateWasEnabled = autoRotateIsEnabled;

                if (Xamarin.Forms.Application.Current is DALSAFEN.Mobile.InTheField.App.App app)
                {
                    // Null is passed to RefreshOrientation, and nothing happens if the current
                    // Forms application is not this app's App type.
                    app.RefreshOrientation(null);
                }
            }
        }

        /// <summary>
        /// Reads ACCELEROMETER_ROTATION, where 1 means auto-rotate is on; a failed read is logged
        /// and treated as off.
        /// </summary>
        bool IsAutoRotateEnabled()
        {
            try
            {
                var rotation = Settings.System.GetInt(Platform.AppContext.ContentResolver, Settings.System.AccelerometerRotation);

                return rotation == 1;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "While checking if system screen rotation was enabled");
            }

            return false;
        }
    }
}
