/*
 * Turns the Bluetooth adapter on or off for the BLE services. Below API 33 the adapter is switched
 * directly. From 33 on, EnableAsync opens the system enable prompt and waits until HandleResult
 * sees the matching activity result or ten seconds pass. It then returns whatever state the
 * adapter is in.
 */
using System;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Plugin.CurrentActivity;
using DALSAFEN.Mobile.Modules.HoursOfService.BLE.Services;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    public class AndroidBluetoothAdapterService : IBluetoothAdapterService
    {
        private readonly BluetoothAdapter _btAdapter;
        /// <summary>
        /// Static so the activity result handler, which has no instance, can complete the wait
        /// started by EnableAsync.
        /// </summary>
        private static TaskCompletionSource<bool> _activityForResultCompleted;

        public bool IsEnabled => _btAdapter?.IsEnabled ?? false;

        /// <summary>
        /// True below API 33, where the adapter is switched without user interaction.
        /// </summary>
        public bool IsAutomatic => (int)Build.VERSION.SdkInt < 33;

        /// <summary>
        /// Sent with the enable prompt; HandleResult ignores results carrying any other code.
        /// </summary>
        public static int RequestCode => 5864389;

        public AndroidBluetoothAdapterService()
        {
            _btAdapter = BluetoothAdapter.DefaultAdapter;
        }

        public async Task<bool> EnableAsync()
        {
            if (!_btAdapter.IsEnabled)
            {
                if ((int)Build.VERSION.SdkInt < 33)
                {
                    _btAdapter.Enable();
                }
                else
                {
                    _activityForResultCompleted ??= new TaskCompletionSource<bool>();
                    CrossCurrentActivity.Current?.Activity?.StartActivityForResult(new Intent(BluetoothAdapter.ActionRequestEnable), RequestCode);
                    // Waits at most 10 seconds; the completion value is ignored and IsEnabled
                    // decides the return.
                    await Task.WhenAny(_activityForResultCompleted.Task, Task.Delay(10000));
                }
            }

            return IsEnabled;
        }

        public Task DisableAsync()
        {
            if (_btAdapter.IsEnabled)
            {
                _btAdapter.Disable();
            }

            return Task.CompletedTask;
        }

        public static void HandleResult(int code)
        {
            if (code == RequestCode)
            {
                _activityForResultCompleted?.TrySetResult(true);
                // Cleared so the next EnableAsync creates a fresh source instead of reusing a
                // completed one.
                _activityForResultCompleted = null;
            }
        }
    }
}
