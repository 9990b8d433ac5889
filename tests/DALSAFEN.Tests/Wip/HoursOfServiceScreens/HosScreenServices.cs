using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.BLE.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.XamarinForms.Interfaces;
using DALSAFEN.Shared.XamarinForms.Models;
using DALSAFEN.Tests.Support;
using SimpleInjector;
using Lifestyle = DALSAFEN.Shared.Mobile.Framework.Common.Models.Lifestyle;

namespace DALSAFEN.Tests.HoursOfServiceScreens
{
    /// <summary>
    /// The hours-of-service services joined as the app's container joins them: each package's own
    /// RegisterDependencies (framework 029, in-the-field 003/005/006 and 017 for sign-in and the
    /// server addresses, HOS 012/011/009/008 and the screens 007), plus what the phone puts beside them
    /// (app info, sign-in client factory, app properties, radio, permissions, notifications), set to
    /// the Local environment (the stub server). Databases it creates on the device are removed on
    /// Dispose.
    /// </summary>
    internal sealed class HosScreenServices : IDependencyRegistration, IDependencyContainer, IDisposable
    {
        private readonly Container _container = new Container();
        private readonly string _dataFolder = Directory.CreateTempSubdirectory("hos-device-").FullName;
        private readonly string[] _newPaths;

        public HosScreenServices(int apiInstance)
        {
            HeadlessForms.Init();
            _newPaths = new[] { "dalsafen.inthefield.db3", "dalsafen.inspect.db3", "dalsafen.hoursofservice.db3" }
                .Select(name => Path.Combine(Documents, name))
                .Where(path => !File.Exists(path)).ToArray();
            Xamarin.Essentials.FileSystem.AppDataDirectory = _dataFolder;
            _container.Options.ResolveUnregisteredConcreteTypes = true;
            _container.Options.AllowOverridingRegistrations = true;
            _container.Options.EnableAutoVerification = false;
            _container.Options.SuppressLifestyleMismatchVerification = true;
            _container.Options.DefaultScopedLifestyle = new SimpleInjector.Lifestyles.AsyncScopedLifestyle();
            _container.RegisterInstance<IDependencyContainer>(this);
            _container.Collection.Register<IModule>(Type.EmptyTypes);
            _container.Collection.Register<IAfterLogoutBeforeSessionEnd>(Type.EmptyTypes);
            Shared.Mobile.Framework.PackageDependencies.RegisterDependencies(this);
            Mobile.InTheField.Business.PackageDependencies.RegisterDependencies(this);
            Mobile.InTheField.Data.Api.PackageDependencies.RegisterDependencies(this);
            Mobile.InTheField.Data.Sqlite.PackageDependencies.RegisterDependencies(this);
            // 017 keeps the signed-in user's local cache (the app registers it with the inspect module).
            Mobile.Modules.Inspect.Data.Sqlite.PackageDependencies.RegisterDependencies(this);
            Mobile.Modules.HoursOfService.Data.Sqlite.PackageDependencies.RegisterDependencies(this);
            Mobile.Modules.HoursOfService.Data.Api.PackageDependencies.RegisterDependencies(this);
            Mobile.Modules.HoursOfService.Business.PackageDependencies.RegisterDependencies(this);
            Mobile.Modules.HoursOfService.BLE.PackageDependencies.RegisterDependencies(this);
            Mobile.Modules.HoursOfService.App.PackageDependencies.RegisterDependencies(this);
            RegisterSingleton<IApplicationPropertiesManager<DalsafenEnvironmentSettings>, ApplicationPropertiesManager<DalsafenEnvironmentSettings>>();
            RegisterSingleton<IApplicationPropertiesManager<bool>, ApplicationPropertiesManager<bool>>();
            RegisterSingleton<IAppInfoService, PhoneAppInfo>();
            RegisterSingleton<IPlatformServices, Framework.TestPlatformServices>();
            RegisterSingleton(() => DispatchProxy.Create<IAuth0ClientFactory, PhoneAuth0ClientFactory>());
            RegisterSingleton<IBluetoothAdapterService, RadioOn>();
            RegisterSingleton<IBluetoothLowEnergyPermissionManager, PermissionsGranted>();
            RegisterSingleton<ILocationPermissionsManager, PermissionsGranted>();
            RegisterSingleton<ILocalNotificationService, NoNotifications>();
            RegisterSingleton<IGeocodingService, NoGeocoder>();
            RegisterSingleton<IXamarinEssentialsGeolocationService, NoPosition>();
            // The app's state machine (the screens' one) for the services that move between screens.
            RegisterSingleton(() => StateMachine);
            GetInstance<IDalsafenEnvironmentManager>().ChangeDalsafenEnvironment(DalsafenEnvironment.Local, apiInstance);
        }

        /// <summary>The AutoMapper profiles of the HOS packages, as 009 collects them.</summary>
        public static AutoMapper.Profile[] MappingProfiles() =>
            new[] { typeof(Mobile.Modules.HoursOfService.App.PackageDependencies).Assembly, typeof(Mobile.Modules.HoursOfService.Business.PackageDependencies).Assembly,
                    typeof(Mobile.Modules.HoursOfService.Data.Sqlite.PackageDependencies).Assembly, typeof(Mobile.Modules.HoursOfService.Data.Api.PackageDependencies).Assembly }
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => typeof(AutoMapper.Profile).IsAssignableFrom(type) && !type.IsAbstract)
                .Select(type => (AutoMapper.Profile)Activator.CreateInstance(type))
                .ToArray();

        /// <summary>The state machine of the screens the services work for.</summary>
        public Shared.Mobile.Framework.StateMachines.IStateMachine StateMachine { get; set; }

        private static string Documents => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        public object GetInstance(Type type) => _container.GetInstance(type);

        public TService GetInstance<TService>() where TService : class => _container.GetInstance<TService>();

        public void RegisterSingleton<TService>() where TService : class => _container.RegisterSingleton<TService>();

        public void RegisterSingleton<TService>(Func<TService> instanceCreator) where TService : class => _container.RegisterSingleton(instanceCreator);

        public void RegisterSingleton<TService, TImplementation>() where TService : class where TImplementation : class, TService => _container.RegisterSingleton<TService, TImplementation>();

        public void RegisterTransient<TImplementation>() where TImplementation : class => _container.Register<TImplementation>();

        public void RegisterTransient<TService, TImplementation>() where TService : class where TImplementation : class, TService => _container.Register<TService, TImplementation>();

        public void RegisterTransient(Type service, Type implementation) => _container.Register(service, implementation);

        public void RegisterTransient(Type openGenericServiceType, Assembly assembly) => _container.Register(openGenericServiceType, new[] { assembly });

        public void RegisterOpenGenericSingleton(Type serviceType, Type implementationType) => _container.RegisterConditional(serviceType, implementationType, SimpleInjector.Lifestyle.Singleton, c => !c.Handled);

        public void RegisterDisposableTransient<TService, TImplementation>() where TService : class where TImplementation : class, IDisposable, TService => _container.Register<TService, TImplementation>();

        public void RegisterDecorator(Type serviceType, Type decoratorType) => _container.RegisterDecorator(serviceType, decoratorType);

        /// <summary>The same pairs as the app's container registers (DALSAFEN contracts).</summary>
        public void RegisterNonGenericImplementations(Assembly assembly, Func<IDependencyRegistrationContext, bool> isMatching, Lifestyle lifestyle = Lifestyle.Singleton)
        {
            var pairs = assembly.GetTypes()
                .Where(type => (type.IsPublic || !type.IsNested) && !type.IsGenericType && !type.IsAbstract && !type.IsEnum)
                .SelectMany(type => type.GetInterfaces(), (type, contract) => (Implementation: type, Contract: contract))
                .Where(pair => pair.Contract.Namespace.StartsWith("DALSAFEN") && pair.Implementation.Namespace.StartsWith("DALSAFEN"))
                .Where(pair => isMatching(new Context(pair.Contract, pair.Implementation)));
            var siLifestyle = lifestyle == Lifestyle.Singleton ? SimpleInjector.Lifestyle.Singleton : SimpleInjector.Lifestyle.Transient;
            foreach (var pair in pairs)
            {
                if (typeof(IRegisterInCollection).IsAssignableFrom(pair.Contract) || pair.Contract == typeof(IBlockLogoutWhenService) || pair.Contract == typeof(IMessageHandler))
                    _container.Collection.Append(pair.Contract, pair.Implementation, siLifestyle);
                else
                    _container.Register(pair.Contract, pair.Implementation, siLifestyle);
            }
        }

        public void Dispose()
        {
            SQLite.SQLiteAsyncConnection.ResetPool();
            foreach (var path in _newPaths)
                File.Delete(path);
            Directory.Delete(_dataFolder, true);
        }

        private sealed class Context : IDependencyRegistrationContext
        {
            public Context(Type serviceType, Type implementationType)
            {
                ServiceType = serviceType;
                ImplementationType = implementationType;
            }

            public Type ServiceType { get; }
            public Type ImplementationType { get; }
        }

        /// <summary>The phone's app info (001/002 provide it in the app): no installation record yet.</summary>
        private sealed class PhoneAppInfo : IAppInfoService
        {
            public string FriendlyVersionString => "1.0.0 (1)";

            public Task<IInstallationInfo> GetInstallationInfo() => Task.FromResult<IInstallationInfo>(null);
        }

        /// <summary>The phone's sign-in client factory (001 provides it in the app).</summary>
        private class PhoneAuth0ClientFactory : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => new Auth0.OidcClient.Auth0Client((Auth0.OidcClient.Auth0ClientOptions)args[0]);
        }

        /// <summary>The phone's radio (001 in the app): on.</summary>
        private sealed class RadioOn : IBluetoothAdapterService
        {
            public bool IsEnabled => true;
            public bool IsAutomatic => true;
            public Task<bool> EnableAsync() => Task.FromResult(true);
            public Task DisableAsync() => Task.CompletedTask;
        }

        /// <summary>The phone's permissions (001 in the app): granted.</summary>
        private sealed class PermissionsGranted : IBluetoothLowEnergyPermissionManager, ILocationPermissionsManager
        {
            public Task<bool> RequestRequiredPermissionsAsync() => Task.FromResult(true);
            public Task<bool> CheckRequiredPermissionsAsync() => Task.FromResult(true);
            public Task RequestLocationPermissionAsNeeded() => Task.CompletedTask;
            public Task<bool> CheckLocationPermissionStatusAsync() => Task.FromResult(true);
        }

        /// <summary>The phone's geocoder (001 in the app): knows no place.</summary>
        private sealed class NoGeocoder : IGeocodingService
        {
            public Task<System.Collections.Generic.IEnumerable<Xamarin.Essentials.Placemark>> GetPlacemarksAsync(Xamarin.Essentials.Location location) =>
                Task.FromResult(Enumerable.Empty<Xamarin.Essentials.Placemark>());
            public Task<System.Collections.Generic.IEnumerable<Xamarin.Essentials.Location>> GetLocationsAsync(string address) =>
                Task.FromResult(Enumerable.Empty<Xamarin.Essentials.Location>());
        }

        /// <summary>The phone's position (018 wraps the device's in the app): none known.</summary>
        private sealed class NoPosition : IXamarinEssentialsGeolocationService
        {
            public Task<Xamarin.Essentials.Location> GetLastKnownLocationAsync() => Task.FromResult<Xamarin.Essentials.Location>(null);
            public Task<Xamarin.Essentials.Location> GetLocationAsync(Xamarin.Essentials.GeolocationRequest request) => Task.FromResult<Xamarin.Essentials.Location>(null);
            public Task<Xamarin.Essentials.Location> GetLocationAsync(TimeSpan requestTimeout) => Task.FromResult<Xamarin.Essentials.Location>(null);
            public double GetDistanceInMiles(double location1_Latitude, double location1_Longitude, double location2_Latitude, double location2_Longitude) => 0;
        }

        /// <summary>The phone's notifications (001 in the app): none shown.</summary>
        private sealed class NoNotifications : ILocalNotificationService
        {
            public ILocalNotification ShowNotification(string title, string body) => null;
            public void HideNotification(ILocalNotification notification) { }
        }
    }
}
