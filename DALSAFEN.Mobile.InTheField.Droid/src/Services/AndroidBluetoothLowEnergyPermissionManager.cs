/*
 * Reports whether the app holds the permissions that Bluetooth Low Energy use needs on Android,
 * and asks for them. Both methods first handle location-when-in-use through the injected
 * permission manager. On Android 12 (API S) or later they also handle the nested permission type
 * covering Bluetooth scan and connect. The two statuses are merged with a bitwise AND, and true is
 * returned only when the merged value equals Granted.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Essentials;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    // https://stackoverflow.com/questions/54878493/xam-droid-init-permissions-for-reading-creating-files

    class AndroidBluetoothLowEnergyPermissionManager : IBluetoothLowEnergyPermissionManager
    {
        private readonly IPermissionManager _permissionManager;

        public AndroidBluetoothLowEnergyPermissionManager(IPermissionManager permissionManager)
        {
            _permissionManager = permissionManager;
        }

        public async Task<bool> CheckRequiredPermissionsAsync()
        {
            var result = await _permissionManager.CheckStatusAsync<Permissions.LocationWhenInUse>();

            // Before Android 12 the scan and connect permissions are not involved, so only the
            // location status decides the result.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
                result &= await _permissionManager.CheckStatusAsync<Android_12_Ble_Scan_and_Connect_PermissionService>();

            return result == PermissionStatus.Granted;
        }

        public async Task<bool> RequestRequiredPermissionsAsync()
        {
            var result = await _permissionManager.RequestAsync<Permissions.LocationWhenInUse>();

            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
                result &= await _permissionManager.RequestAsync<Android_12_Ble_Scan_and_Connect_PermissionService>();

            return result == PermissionStatus.Granted;
        }

        /// <summary>
        /// Declares BLUETOOTH_CONNECT and BLUETOOTH_SCAN, both flagged as runtime permissions, so
        /// Xamarin.Essentials checks and requests them together as one permission.
        /// </summary>
        public class Android_12_Ble_Scan_and_Connect_PermissionService : Permissions.BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions
            {
                get
                {
                    var permissions = new List<(string androidPermission, bool isRuntime)>
                    {
                        (Android.Manifest.Permission.BluetoothConnect, true),
                        (Android.Manifest.Permission.BluetoothScan, true)
                    };

                    return permissions.ToArray();
                }
            }
        }
    }
}
