using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AutoMapper;
using DALSAFEN.Mobile.InTheField.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Tests.Support;
using SimpleInjector;
using Lifestyle = DALSAFEN.Shared.Mobile.Framework.Common.Models.Lifestyle;

namespace DALSAFEN.Tests.Locate
{
    /// <summary>
    /// The locate and safety services joined as the app's container joins them: each package's own
    /// RegisterDependencies (framework 029, in-the-field 003/005/006 for sign-in, server addresses and
    /// the MQTT settings, 017 for the signed-in user's local copy, locate 019/021/022, safety 024/025/026), plus what the phone and the app
    /// put beside them (platform, device id, push token, battery, location mode, GPS, app info, sign-in client,
    /// MQTT client, AutoMapper), set to the Local environment (the stub server and its broker), on
    /// the headless Xamarin.Forms platform. Each instance is a new phone (its own device id); the
    /// databases it creates and the locate/safety app properties are removed on Dispose.
    /// </summary>
    internal sealed class PhoneServices : IDependencyRegistration, IDependencyContainer, IDisposable
    {
        private readonly Container _container = new Container();
        private readonly string[] _newDatabases;

        public PhoneServices(int apiInstance)
        {
            HeadlessForms.Init();
            _newDatabases = new[] { "dalsafen.locate.db3", "dalsafen.inthefield.db3", "dalsafen.inspect.db3" }
                .Select(name => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), name))
                .Where(path => !File.Exists(path)).ToArray();
            _container.Options.ResolveUnregisteredConcreteTypes = true;
            _container.Options.EnableAutoVerification = false;
            _container.Options.SuppressLifestyleMismatchVerification = true;
            _container.RegisterInstance<IDependencyContainer>(this);
            _container.Collection.Register<IModule>(Type.EmptyTypes);
            _container.Collection.Register<IBlockLogoutWhenService>(Type.EmptyTypes);
            _container.Collection.Register<IAfterLogoutBeforeSessionEnd>(Type.EmptyTypes);
            Shared.Mobile.Framework.PackageDependencies.RegisterDependencies(this);
            Mobile.InTheField.Business.PackageDependencies.RegisterDependencies(this);
            Mobile.InTheField.Data.Api.PackageDependencies.RegisterDependencies(this);
            Mobile.InTheField.Data.Sqlite.PackageDependencies.RegisterDependencies(this);
            Mobile.Modules.Inspect.Data.Sqlite.PackageDependencies.RegisterDependencies(this);
            Mobile.Modules.Locate.Business.PackageDependencies.RegisterDependencies(this);
            Mobile.Modules.Locate.Data.Api.PackageDependencies.RegisterDependencies(this);
            Mobile.Modules.Locate.Data.Sqlite.PackageDependencies.RegisterDependencies(this);
            Mobile.Modules.Safety.Business.PackageDependencies.RegisterDependencies(this);
            Mobile.Modules.Safety.Data.Api.PackageDependencies.RegisterDependencies(this);
            Mobile.Modules.Safety.Data.AppProperties.PackageDependencies.RegisterDependencies(this);
            RegisterSingleton<IApplicationPropertiesManager<DalsafenEnvironmentSettings>, ApplicationPropertiesManager<DalsafenEnvironmentSettings>>();
            RegisterSingleton<IApplicationPropertiesManager<bool>, ApplicationPropertiesManager<bool>>();
            RegisterSingleton<IApplicationPropertiesManager<DateTimeOffset?>, ApplicationPropertiesManager<DateTimeOffset?>>();
            var mapperConfiguration = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<Mobile.Modules.Locate.Data.Sqlite.MappingProfile>();
                cfg.AddProfile<Mobile.Modules.Inspect.Data.Sqlite.MappingProfile>();
            });
            RegisterSingleton<IMapper>(() => new Mapper(mapperConfiguration));
            RegisterTransient<IMqttClientFactory, Shared.MQTT.MqttClientFactory>();
            RegisterTransient<IMqttMessageBuilder, Shared.MQTT.MqttMessageBuilder>();
            RegisterTransient<IMqttCredentialsManager, MqttCredentialsManager>();
            RegisterSingleton<IAppInfoService, PhoneAppInfo>();
            RegisterSingleton(() => DispatchProxy.Create<IAuth0ClientFactory, PhoneAuth0ClientFactory>());
            RegisterSingleton<IDeviceInfoAccessor>(() => new PhoneDeviceInfo(DeviceId));
            RegisterSingleton<ITokenAccessor, PhoneTokenAccessor>();
            RegisterSingleton<IPlatformServices, PhonePlatform>();
            RegisterSingleton<IBatteryInfo>(() => Battery);
            RegisterSingleton<ILocationModeChangeListener>(() => LocationMode);
            RegisterSingleton<ILocationSourceService>(() => Gps);
            Gps.InferMovementState = GetInstance<Mobile.Modules.Locate.Common.Services.IInferMovementStateService>();
            GetInstance<IDalsafenEnvironmentManager>().ChangeDalsafenEnvironment(DalsafenEnvironment.Local, apiInstance);
        }

        public string DeviceId { get; } = "phone-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public PhoneBattery Battery { get; } = new PhoneBattery();

        public PhoneLocationMode LocationMode { get; } = new PhoneLocationMode();

        public PhoneGps Gps { get; } = new PhoneGps();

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

        /// <summary>The same pairs as the app's container registers (DALSAFEN contracts, minus message handlers).</summary>
        public void RegisterNonGenericImplementations(Assembly assembly, Func<IDependencyRegistrationContext, bool> isMatching, Lifestyle lifestyle = Lifestyle.Singleton)
        {
            var pairs = assembly.GetTypes()
                .Where(type => (type.IsPublic || !type.IsNested) && !type.IsGenericType && !type.IsAbstract && !type.IsEnum)
                .SelectMany(type => type.GetInterfaces(), (type, contract) => (Implementation: type, Contract: contract))
                .Where(pair => pair.Contract.Namespace.StartsWith("DALSAFEN") && pair.Implementation.Namespace.StartsWith("DALSAFEN"))
                .Where(pair => pair.Contract != typeof(IMessageHandler))
                .Where(pair => isMatching(new Context(pair.Contract, pair.Implementation)));
            var siLifestyle = lifestyle == Lifestyle.Singleton ? SimpleInjector.Lifestyle.Singleton
                : lifestyle == Lifestyle.Scoped ? SimpleInjector.Lifestyle.Singleton : SimpleInjector.Lifestyle.Transient;
            foreach (var pair in pairs)
            {
                if (typeof(IRegisterInCollection).IsAssignableFrom(pair.Contract))
                    _container.Collection.Append(pair.Contract, pair.Implementation, siLifestyle);
                else
                    _container.Register(pair.Contract, pair.Implementation, siLifestyle);
            }
        }

        public void Dispose()
        {
            SQLite.SQLiteAsyncConnection.ResetPool();
            foreach (var path in _newDatabases.SelectMany(database => new[] { database, database + "-wal", database + "-shm" }))
                File.Delete(path);
            var properties = Xamarin.Forms.Application.Current.Properties;
            foreach (var key in properties.Keys.Where(k => k.StartsWith("DALSAFEN.Mobile.Modules.Locate.") || k.StartsWith("DALSAFEN.Mobile.Modules.Safety.")).ToList())
                properties.Remove(key);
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

        private sealed class PhoneAppInfo : IAppInfoService
        {
            public string FriendlyVersionString => "1.0.0 (1)";

            public Task<IInstallationInfo> GetInstallationInfo() => Task.FromResult<IInstallationInfo>(null);
        }

        /// <summary>
        /// The sign-in client factory, made at run time so that no type of this assembly names the
        /// sign-in package in its members (the container test loads this assembly without it).
        /// </summary>
        private class PhoneAuth0ClientFactory : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => new Auth0.OidcClient.Auth0Client((Auth0.OidcClient.Auth0ClientOptions)args[0]);
        }

        private sealed class PhoneDeviceInfo : DeviceInfoAccessor
        {
            private readonly string _id;

            public PhoneDeviceInfo(string id) => _id = id;

            public override string GetPlatformDeviceId() => _id;
        }

        private sealed class PhonePlatform : IPlatformServices
        {
            public void CloseApp() { }

            public Task GoToStoreAsync() => Task.CompletedTask;

            public void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);

            public Task OpenLocationServiceSettingsAsync() => Task.CompletedTask;

            public void OpenAppPermissions() { }

            public Version OS_Version => new Version(11, 0);

            public string RuntimePlatform => Xamarin.Forms.Device.RuntimePlatform;
        }

        private sealed class PhoneTokenAccessor : BaseTokenAccessor
        {
            public PhoneTokenAccessor(INetworkAccessAccessor networkAccessAccessor) : base(networkAccessAccessor) { }

            public override Task<string> GetPushMessageToken() => Task.FromResult("push-token");
        }
    }
}
