using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.HoursOfService.BLE.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.XamarinForms.Interfaces;
using DALSAFEN.Shared.XamarinForms.Models;

namespace DALSAFEN.Tests.HoursOfService
{
    internal static class HosPhone
    {
        /// <summary>What the app's container gathers by scanning and the phone's own project (001) supplies: app info, radio on, permissions granted, notifications, no geocoder.</summary>
        public static void Register(IDependencyRegistration container)
        {
            var services = (HosServices)container;
            services.RegisterCollection<IMessageHandler>(typeof(DutyStatusMonitorMessageHandler));
            services.RegisterCollection<Shared.Mobile.Framework.Models.IModule>(typeof(HoursOfServiceScope));
            services.RegisterCollection<IBlockLogoutWhenService>();
            services.RegisterCollection<IAfterLogoutBeforeSessionEnd>();
            services.RegisterSingleton<IApplicationPropertiesManager<DalsafenEnvironmentSettings>, Shared.Mobile.Framework.Services.ApplicationPropertiesManager<DalsafenEnvironmentSettings>>();
            services.RegisterSingleton<IAppInfoService, PhoneAppInfo>();
            services.RegisterSingleton(() => System.Reflection.DispatchProxy.Create<Mobile.InTheField.Common.Services.IAuth0ClientFactory, PhoneAuth0ClientFactory>());
            services.RegisterSingleton<IPlatformServices, Framework.TestPlatformServices>();
            services.RegisterSingleton<IBluetoothAdapterService, RadioOn>();
            services.RegisterSingleton<IBluetoothLowEnergyPermissionManager, PermissionsGranted>();
            services.RegisterSingleton<ILocalNotificationService, NoNotifications>();
            services.RegisterSingleton<IGeocodingService, NoAddresses>();
            services.RegisterSingleton<Shared.Mobile.Framework.Services.IXamarinEssentialsGeolocationService, NoPosition>();
            services.RegisterSingleton<ILocationPermissionsManager, PermissionsGranted>();
        }

        /// <summary>The hours-of-service module as the app lists it (007's module: its scope is what the services check).</summary>
        private sealed class HoursOfServiceScope : Shared.Mobile.Framework.Models.IModule
        {
            public string DisplayName => "Hours of Service";
            public string ScopeName => "hos:module";
            public Xamarin.Forms.ImageSource Image => null;
            public Task OnEntering() => Task.CompletedTask;
            public Task OnExiting() => Task.CompletedTask;
            public Task Init(IDependencyContainer container) => Task.CompletedTask;
            public IEnumerable<Xamarin.Forms.MenuItem> GetSubMenuItems() => Enumerable.Empty<Xamarin.Forms.MenuItem>();
            public Type DefaultState => null;
            public Task RequestRequiredPermissions() => Task.CompletedTask;
            public double Sequence => 1;
            public string UnauthorizedMessage => null;
            public string MarketingUrl => null;
        }

        /// <summary>The phone's sign-in client factory (001): a client of the sign-in stand-in.</summary>
        public class PhoneAuth0ClientFactory : System.Reflection.DispatchProxy
        {
            protected override object Invoke(System.Reflection.MethodInfo targetMethod, object[] args) => new Auth0.OidcClient.Auth0Client((Auth0.OidcClient.Auth0ClientOptions)args[0]);
        }

        private sealed class PhoneAppInfo : IAppInfoService
        {
            public string FriendlyVersionString => "1.0.0 (1)";
            public Task<IInstallationInfo> GetInstallationInfo() => Task.FromResult<IInstallationInfo>(null);
        }

        private sealed class RadioOn : IBluetoothAdapterService
        {
            public bool IsEnabled => true;
            public bool IsAutomatic => true;
            public Task<bool> EnableAsync() => Task.FromResult(true);
            public Task DisableAsync() => Task.CompletedTask;
        }

        private sealed class PermissionsGranted : IBluetoothLowEnergyPermissionManager, ILocationPermissionsManager
        {
            public Task RequestLocationPermissionAsNeeded() => Task.CompletedTask;
            public Task<bool> CheckLocationPermissionStatusAsync() => Task.FromResult(true);
            public Task<bool> RequestRequiredPermissionsAsync() => Task.FromResult(true);
            public Task<bool> CheckRequiredPermissionsAsync() => Task.FromResult(true);
        }

        private sealed class NoAddresses : IGeocodingService
        {
            public Task<System.Collections.Generic.IEnumerable<Xamarin.Essentials.Placemark>> GetPlacemarksAsync(Xamarin.Essentials.Location location) => Task.FromResult(Enumerable.Empty<Xamarin.Essentials.Placemark>());
            public Task<System.Collections.Generic.IEnumerable<Xamarin.Essentials.Location>> GetLocationsAsync(string address) => Task.FromResult(Enumerable.Empty<Xamarin.Essentials.Location>());
        }

        /// <summary>018 registers the device's position service in the app; no position here.</summary>
        private sealed class NoPosition : Shared.Mobile.Framework.Services.IXamarinEssentialsGeolocationService
        {
            public Task<Xamarin.Essentials.Location> GetLastKnownLocationAsync() => Task.FromResult<Xamarin.Essentials.Location>(null);
            public Task<Xamarin.Essentials.Location> GetLocationAsync(Xamarin.Essentials.GeolocationRequest request) => Task.FromResult<Xamarin.Essentials.Location>(null);
            public Task<Xamarin.Essentials.Location> GetLocationAsync(TimeSpan requestTimeout) => Task.FromResult<Xamarin.Essentials.Location>(null);
            public double GetDistanceInMiles(double latitude1, double longitude1, double latitude2, double longitude2) => 0;
        }

        private sealed class NoNotifications : ILocalNotificationService
        {
            public ILocalNotification ShowNotification(string title, string body) => null;
            public void HideNotification(ILocalNotification notification) { }
        }
    }
}
