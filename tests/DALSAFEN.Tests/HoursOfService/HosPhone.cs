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
using DALSAFEN.Tests.Support;

namespace DALSAFEN.Tests.HoursOfService
{
    internal static class HosPhone
    {
        /// <summary>What the app's container gathers by scanning and the phone's own project (Droid) supplies: radio on, permissions granted, notifications, no geocoder.</summary>
        public static void Register(IDependencyRegistration container)
        {
            var services = (PhoneContainer)container;
            services.RegisterCollection<IMessageHandler>(typeof(DutyStatusMonitorMessageHandler));
            services.AppendToCollection(System.Reflection.DispatchProxy.Create<Shared.Mobile.Framework.Models.IModule, HoursOfServiceScope>());
            services.RegisterSingleton<IBluetoothAdapterService, RadioOn>();
            services.RegisterSingleton<IBluetoothLowEnergyPermissionManager, PermissionsGranted>();
            services.RegisterSingleton<ILocalNotificationService, NoNotifications>();
            services.RegisterSingleton(() => System.Reflection.DispatchProxy.Create<IGeocodingService, NoAddresses>());
            services.RegisterSingleton<Shared.Mobile.Framework.Services.IXamarinEssentialsGeolocationService, NoPosition>();
            services.RegisterSingleton<ILocationPermissionsManager, PermissionsGranted>();
        }

        /// <summary>
        /// The hours-of-service module as the app lists it (HoursOfService.App's module: its scope is what the services check), made at
        /// run time so that the framework container test, which scans this assembly for modules, finds none.
        /// </summary>
        private class HoursOfServiceScope : System.Reflection.DispatchProxy
        {
            protected override object Invoke(System.Reflection.MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    case "get_DisplayName": return "Hours of Service";
                    case "get_ScopeName": return "hos:module";
                    case "get_Sequence": return 1d;
                    case nameof(Shared.Mobile.Framework.Models.IModule.GetSubMenuItems): return Enumerable.Empty<Xamarin.Forms.MenuItem>();
                    default: return targetMethod.ReturnType == typeof(Task) ? Task.CompletedTask : null;
                }
            }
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

        /// <summary>
        /// No addresses, made at run time so that no type of this assembly names the Essentials types in a
        /// module's members (the framework container test loads this assembly in a load context of its own).
        /// </summary>
        private class NoAddresses : System.Reflection.DispatchProxy
        {
            protected override object Invoke(System.Reflection.MethodInfo targetMethod, object[] args) => targetMethod.Name == nameof(IGeocodingService.GetPlacemarksAsync)
                ? Task.FromResult(Enumerable.Empty<Xamarin.Essentials.Placemark>())
                : Task.FromResult(Enumerable.Empty<Xamarin.Essentials.Location>());
        }

        /// <summary>Locate.App registers the device's position service in the app; no position here.</summary>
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
