using DALSAFEN.Mobile.InTheField.Common.Services;
using DALSAFEN.Mobile.InTheField.Droid.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.BLE.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.XamarinForms.Interfaces;

namespace DALSAFEN.Mobile.InTheField.Droid
{
    /// <summary>
    /// The Android implementations of the platform services the shared code resolves.
    /// </summary>
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            container.RegisterSingleton<IPlatformServices, AndroidPlatformServices>();
            container.RegisterSingleton<IDeviceInfoAccessor, AndroidDeviceInfoAccessor>();
            container.RegisterSingleton<IAppInfoService, AndroidAppInfoService>();
            container.RegisterSingleton<ITokenAccessor, AndroidFirebaseTokenAccessor>();
            container.RegisterSingleton<IAuth0ClientFactory, AndroidAuth0ClientFactory>();
            container.RegisterSingleton<IScreenOrientationManager, AndroidScreenOrientationManager>();
            container.RegisterSingleton<IKeyboardAccessor, AndroidKeyboardAccessor>();
            container.RegisterSingleton<IFileSystem, AndroidFileSystem>();
            container.RegisterSingleton<IPhotoCaptureService, AndroidPhotoCaptureService>();
            container.RegisterSingleton<ILocationPermissionsManager, AndroidLocationPermissionManager>();
            container.RegisterSingleton<ILocationModeChangeListener, LocationServicesBroadcastReceiver>();
            container.RegisterSingleton<IBackgroundRefreshStatusService, AndroidBackgroundRefreshStatusService>();
            container.RegisterSingleton<IBluetoothAdapterService, AndroidBluetoothAdapterService>();
            container.RegisterSingleton<IBluetoothLowEnergyPermissionManager, AndroidBluetoothLowEnergyPermissionManager>();
            container.RegisterSingleton<IGeocodingService, AndroidGeocodingService>();
            container.RegisterSingleton<ILocalNotificationService, AndroidInTheFieldLocalNotificationService>();
            container.RegisterSingleton<INotificationPermissionService, AndroidNotificationPermissionService>();
        }
    }
}
