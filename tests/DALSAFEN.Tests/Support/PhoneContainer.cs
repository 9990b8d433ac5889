using System;
using System.IO;
using System.Linq;
using System.Reflection;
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
using SimpleInjector;
using Lifestyle = DALSAFEN.Shared.Mobile.Framework.Common.Models.Lifestyle;

namespace DALSAFEN.Tests.Support
{
    /// <summary>
    /// A phone running the app's services as the app's container joins them: what the app (InTheField.App)
    /// and the phone (Droid) put beside the packages (app properties, MQTT client, app info, platform,
    /// push token, sign-in client factory), then the given packages' own RegisterDependencies (the
    /// area's own phone parts among them may take the place of the phone's), set to the Local environment
    /// (the stub server), on the headless Xamarin.Forms platform with a data folder of its own.
    /// The device files it creates are removed on Dispose.
    /// </summary>
    internal sealed class PhoneContainer : IDependencyRegistration, IDependencyContainer, IDisposable
    {
        private readonly Container _container = new Container();
        private readonly string _dataFolder = Directory.CreateTempSubdirectory("phone-").FullName;
        private readonly string _deviceDataFolder;
        private readonly string[] _newPaths;
        private readonly Type[] _scannedCollections;

        public PhoneContainer(int? apiInstance, string[] deviceFiles, params Action<IDependencyRegistration>[] packages)
            : this(apiInstance, deviceFiles, Type.EmptyTypes, packages)
        {
        }

        /// <param name="apiInstance">The stub server instance the Local environment points at; null leaves the environment unset.</param>
        /// <param name="deviceFiles">Files and folders in the phone's documents the packages create; those this phone creates are removed on Dispose.</param>
        /// <param name="scannedCollections">Contracts the app's container gathers by scanning (message handlers, ...): the implementations
        /// the packages name are appended as their collections, where otherwise message handlers are left out.</param>
        /// <param name="packages">Each package's RegisterDependencies, and the area's own phone parts, in the app's order.</param>
        public PhoneContainer(int? apiInstance, string[] deviceFiles, Type[] scannedCollections, params Action<IDependencyRegistration>[] packages)
        {
            HeadlessForms.Init();
            _scannedCollections = scannedCollections;
            _newPaths = deviceFiles.Select(name => Path.Combine(Documents, name))
                .Where(path => !File.Exists(path) && !Directory.Exists(path)).ToArray();
            _deviceDataFolder = Xamarin.Essentials.FileSystem.AppDataDirectory;
            Xamarin.Essentials.FileSystem.AppDataDirectory = _dataFolder;
            _container.Options.ResolveUnregisteredConcreteTypes = true;
            _container.Options.AllowOverridingRegistrations = true;
            _container.Options.EnableAutoVerification = false;
            // The modules' singleton services hold transient and scoped handlers throughout.
            _container.Options.SuppressLifestyleMismatchVerification = true;
            _container.Options.DefaultScopedLifestyle = new SimpleInjector.Lifestyles.AsyncScopedLifestyle();
            _container.RegisterInstance<IDependencyContainer>(this);
            _container.Collection.Register<IModule>(Type.EmptyTypes);
            _container.Collection.Register<IAfterLogoutBeforeSessionEnd>(Type.EmptyTypes);
            if (!scannedCollections.Contains(typeof(IBlockLogoutWhenService)))
                _container.Collection.Register<IBlockLogoutWhenService>(Type.EmptyTypes);
            // As the app registers them (InTheField.App's PackageDependencies).
            RegisterSingleton<IApplicationPropertiesManager<DalsafenEnvironmentSettings>, ApplicationPropertiesManager<DalsafenEnvironmentSettings>>();
            RegisterSingleton<IApplicationPropertiesManager<bool>, ApplicationPropertiesManager<bool>>();
            RegisterTransient<IMqttClientFactory, Shared.MQTT.MqttClientFactory>();
            RegisterTransient<IMqttMessageBuilder, Shared.MQTT.MqttMessageBuilder>();
            RegisterTransient<IMqttCredentialsManager, MqttCredentialsManager>();
            // As the phone registers them (Droid's PackageDependencies).
            RegisterSingleton<IAppInfoService, Framework.TestAppInfoService>();
            RegisterSingleton<IPlatformServices, Framework.TestPlatformServices>();
            RegisterSingleton<ITokenAccessor, Framework.TestTokenAccessor>();
            RegisterSingleton(() => DispatchProxy.Create<IAuth0ClientFactory, PhoneAuth0ClientFactory>());
            foreach (var register in packages)
                register(this);
            if (apiInstance.HasValue)
                GetInstance<IDalsafenEnvironmentManager>().ChangeDalsafenEnvironment(DalsafenEnvironment.Local, apiInstance.Value);
        }

        /// <summary>
        /// The packages every signed-in phone has (Shared.Mobile.Framework, InTheField.Business,
        /// .Data.Api and .Data.Sqlite, and Inspect.Data.Sqlite
        /// for the signed-in user's local copy, which the app registers with the inspect module),
        /// followed by the given ones.
        /// </summary>
        public static Action<IDependencyRegistration>[] InTheField(params Action<IDependencyRegistration>[] modulePackages) =>
            new Action<IDependencyRegistration>[]
            {
                Shared.Mobile.Framework.PackageDependencies.RegisterDependencies,
                Mobile.InTheField.Business.PackageDependencies.RegisterDependencies,
                Mobile.InTheField.Data.Api.PackageDependencies.RegisterDependencies,
                Mobile.InTheField.Data.Sqlite.PackageDependencies.RegisterDependencies,
                Mobile.Modules.Inspect.Data.Sqlite.PackageDependencies.RegisterDependencies,
            }.Concat(modulePackages).ToArray();

        /// <summary>One AutoMapper of the profiles in the given assemblies, configured as HoursOfService.Business's PackageDependencies configures the app's.</summary>
        public static Action<IDependencyRegistration> MapperOf(params Assembly[] profileAssemblies) => container =>
        {
            var configuration = new MapperConfiguration(cfg =>
            {
                cfg.ShouldMapMethod = method => false;
                cfg.AddMaps(profileAssemblies);
            });
            container.RegisterSingleton<IMapper>(() => new Mapper(configuration));
        };

        public static string Documents => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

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

        /// <summary>The same pairs as the app's container registers (DALSAFEN contracts, minus message handlers unless scanned).</summary>
        public void RegisterNonGenericImplementations(Assembly assembly, Func<IDependencyRegistrationContext, bool> isMatching, Lifestyle lifestyle = Lifestyle.Singleton)
        {
            var pairs = assembly.GetTypes()
                .Where(type => (type.IsPublic || !type.IsNested) && !type.IsGenericType && !type.IsAbstract && !type.IsEnum)
                .SelectMany(type => type.GetInterfaces(), (type, contract) => (Implementation: type, Contract: contract))
                .Where(pair => pair.Contract.Namespace.StartsWith("DALSAFEN") && pair.Implementation.Namespace.StartsWith("DALSAFEN"))
                .Where(pair => pair.Contract != typeof(IMessageHandler) || _scannedCollections.Contains(pair.Contract))
                .Where(pair => isMatching(new Context(pair.Contract, pair.Implementation)));
            // Scoped: one per container, as the app's container scope gives outside an async scope.
            var siLifestyle = lifestyle == Lifestyle.Transient ? SimpleInjector.Lifestyle.Transient : SimpleInjector.Lifestyle.Singleton;
            foreach (var pair in pairs)
            {
                if (typeof(IRegisterInCollection).IsAssignableFrom(pair.Contract) || _scannedCollections.Contains(pair.Contract))
                    _container.Collection.Append(pair.Contract, pair.Implementation, siLifestyle);
                else
                    _container.Register(pair.Contract, pair.Implementation, siLifestyle);
            }
        }

        /// <summary>A collection the app's container gathers by scanning (message handlers, modules).</summary>
        public void RegisterCollection<TService>(params Type[] implementations) where TService : class => _container.Collection.Register<TService>(implementations);

        /// <summary>One more item, made by the caller, of such a collection.</summary>
        public void AppendToCollection<TService>(TService instance) where TService : class => _container.Collection.AppendInstance(instance);

        public void Dispose()
        {
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
            SQLite.SQLiteAsyncConnection.ResetPool();
            foreach (var path in _newPaths.SelectMany(path => new[] { path, path + "-wal", path + "-shm" }))
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                else
                    File.Delete(path);
            }
            // Back to the device's folder, so the app properties saved later do not bring this one back.
            Xamarin.Essentials.FileSystem.AppDataDirectory = _deviceDataFolder;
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

        /// <summary>
        /// The phone's sign-in client factory (the Droid project provides it in the app), made at run time so that
        /// no type of this assembly names the sign-in package in its members (the framework container
        /// test loads this assembly in a framework-only load context, without it).
        /// </summary>
        private class PhoneAuth0ClientFactory : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => new Auth0.OidcClient.Auth0Client((Auth0.OidcClient.Auth0ClientOptions)args[0]);
        }
    }
}
