/*
 * Maps a desired layout orientation onto the requested screen orientation of the current Android
 * activity, taking the device idiom and the system auto-rotate setting into account. A non-null
 * value picks sensor-driven portrait or landscape when auto-rotate is on, and fixed portrait or
 * landscape when it is off. With no value, phones are held in portrait and other devices follow
 * the sensor when auto-rotate is on. Otherwise, if the activity was sensor-driven or unspecified,
 * the screen is locked into the orientation it currently shows. Errors are logged, and any
 * orientation already set stays.
 */
using System;
using Android.Content.PM;
using Android.Database;
using Android.Net;
using Android.Provider;
using Android.Views;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.XamarinForms.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Platform = Xamarin.Essentials.Platform;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    // https://stackoverflow.com/questions/39262004/prevent-auto-rotation-when-android-auto-rotate-setting-is-enabled

    public class AndroidScreenOrientationManager : IScreenOrientationManager
    {
        public AndroidScreenOrientationManager()
        {
            Log.Info($"AndroidScreenOrientationManager - Device.Idiom = {Device.Idiom} | " +
                $"Current: {Platform.CurrentActivity?.RequestedOrientation} ");
        }

        public void SetOrientation(StackOrientation? orientation)
        {
            try
            {
                var autoRotateIsEnabled = IsAutoRotateEnabled();

                Log.Verbose($"AndroidScreenOrientationManager - " +
                    $"Current: {Platform.CurrentActivity.RequestedOrientation} | " +
                    $"Desired: {orientation?.ToString() ?? "NULL"} | " +
                    $"System screen rotation: {(autoRotateIsEnabled ? "ON" : "OFF")}");

                // Null means there is no preferred orientation, so the choice falls to the idiom
                // and the system setting.
                if (orientation == null)
                {
                    if (Device.Idiom.Equals(TargetIdiom.Phone))
                    {
                        Log.Verbose($"AndroidScreenOrientationManager - Updating to: {ScreenOrientation.Portrait}");
                        Platform.CurrentActivity.RequestedOrientation = ScreenOrientation.Portrait;
                    }
                    else if (autoRotateIsEnabled)
                    {
                        Log.Verbose($"AndroidScreenOrientationManager - Updating to: {ScreenOrientation.Sensor}");
                        Platform.CurrentActivity.RequestedOrientation = ScreenOrientation.Sensor;
                    }
                    else if (Platform.CurrentActivity.RequestedOrientation == ScreenOrientation.Sensor ||
                        Platform.CurrentActivity.RequestedOrientation == ScreenOrientation.Unspecified)
                    {
                        // With auto-rotate off and an activity still free to rotate, the current
                        // physical orientation is pinned so the screen stops following the sensor;
                        // if that orientation cannot be read, nothing changes.
                        var orientationToLockInto = GetCurrentOrientation();

                        if (orientationToLockInto.HasValue)
                        {
                            Log.Verbose($"AndroidScreenOrientationManager - Locking into {orientationToLockInto}");
                            Platform.CurrentActivity.RequestedOrientation = orientationToLockInto.Value;
                        }
                    }
                    else
                    {
                        Log.Verbose($"AndroidScreenOrientationManager - Desired orientation not set, and system screen rotation is off. Making no changes");
                    }
                }
                else if (orientation == StackOrientation.Vertical)
                {
                    Log.Verbose($"AndroidScreenOrientationManager - Updating to: {ScreenOrientation.SensorPortrait}");
                    Platform.CurrentActivity.RequestedOrientation = autoRotateIsEnabled ? ScreenOrientation.SensorPortrait : ScreenOrientation.Portrait;
                }
                else
                {
                    // Any non-null value other than Vertical, such as Horizontal, is treated as
                    // landscape.
                    Log.Verbose($"AndroidScreenOrientationManager - Updating to: {ScreenOrientation.SensorLandscape}");
                    Platform.CurrentActivity.RequestedOrientation = autoRotateIsEnabled ? ScreenOrientation.SensorLandscape : ScreenOrientation.Landscape;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"While changing orientation to {orientation}");
            }
        }

        /// <summary>
        /// Reads ACCELEROMETER_ROTATION as the rotation observer does: 1 means auto-rotate is on,
        /// and a failed read counts as off.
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

        /// <summary>
        /// Combines the configuration's portrait or landscape flag with the display rotation to
        /// choose a plain or reverse orientation. For example, a landscape configuration with
        /// Rotation270 gives ReverseLandscape, while Rotation90 gives Landscape. Returns null when
        /// reading from the activity fails.
        /// </summary>
        ScreenOrientation? GetCurrentOrientation()
        {
            ScreenOrientation? orientation = null;

            try
            {
                var currentOrientation = Platform.CurrentActivity.Resources.Configuration.Orientation;
                var surfaceOrientation = Platform.CurrentActivity.WindowManager.DefaultDisplay.Rotation;

                if (currentOrientation == Android.Content.Res.Orientation.Portrait)
                {
                    orientation = ScreenOrientation.Portrait;

                    // Portrait is reversed only when the display is rotated 180 degrees.
                    if (surfaceOrientation == SurfaceOrientation.Rotation180)
                        orientation = ScreenOrientation.ReversePortrait;
                }
                else
                {
                    // Any configuration value other than portrait, including square or undefined,
                    // is treated as landscape.
                    orientation = ScreenOrientation.Landscape;

                    if (surfaceOrientation == SurfaceOrientation.Rotation270)
                        orientation = ScreenOrientation.ReverseLandscape;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "While checking system orientation");
            }

            return orientation;
        }
    }
}
