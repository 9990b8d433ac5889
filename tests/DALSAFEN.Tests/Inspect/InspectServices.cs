using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AutoMapper;
using DALSAFEN.Mobile.InTheField.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Tests.Support;
using SimpleInjector;
using Lifestyle = DALSAFEN.Shared.Mobile.Framework.Common.Models.Lifestyle;

namespace DALSAFEN.Tests.Inspect
{
    /// <summary>
    /// The inspection services joined as the app's container joins them: each package's own
    /// RegisterDependencies (framework 029, in-the-field 003/005/006 for sign-in and the server
    /// addresses, inspect 015/014/016/017), plus what the phone and the other modules put beside
    /// them (app info, sign-in client factory, app properties, the AutoMapper profiles), set to the
    /// Local environment (the stub server). Databases and photo folders it creates on the device are
    /// removed on Dispose.
    /// </summary>
    internal sealed class InspectServices : IDependencyRegistration, IDependencyContainer, IDisposable
    {
        private readonly Container _container = new Container();
        private readonly string _dataFolder = Directory.CreateTempSubdirectory("inspect-device-").FullName;
        private readonly string[] _newPaths;

        public InspectServices(int apiInstance)
        {
            HeadlessForms.Init();
            _newPaths = new[] { "dalsafen.inthefield.db3", "dalsafen.inspect.db3", "Photos" }
                .Select(name => Path.Combine(Documents, name))
                .Where(path => !File.Exists(path) && !Directory.Exists(path)).ToArray();
            Xamarin.Essentials.FileSystem.AppDataDirectory = _dataFolder;
            _container.Options.ResolveUnregisteredConcreteTypes = true;
            _container.Options.EnableAutoVerification = false;
            // The modules' singleton services hold transient and scoped handlers throughout.
            _container.Options.SuppressLifestyleMismatchVerification = true;
            _container.RegisterInstance<IDependencyContainer>(this);
            _container.Collection.Register<IModule>(Type.EmptyTypes);
            _container.Collection.Register<IBlockLogoutWhenService>(Type.EmptyTypes);
            _container.Collection.Register<IAfterLogoutBeforeSessionEnd>(Type.EmptyTypes);
            Shared.Mobile.Framework.PackageDependencies.RegisterDependencies(this);
            Mobile.InTheField.Business.PackageDependencies.RegisterDependencies(this);
            Mobile.InTheField.Data.Api.PackageDependencies.RegisterDependencies(this);
            Mobile.InTheField.Data.Sqlite.PackageDependencies.RegisterDependencies(this);
            Mobile.Modules.Inspect.Common.PackageDependencies.RegisterDependencies(this);
            Mobile.Modules.Inspect.Business.PackageDependencies.RegisterDependencies(this);
            Mobile.Modules.Inspect.Data.Api.PackageDependencies.RegisterDependencies(this);
            Mobile.Modules.Inspect.Data.Sqlite.PackageDependencies.RegisterDependencies(this);
            RegisterSingleton<IApplicationPropertiesManager<DalsafenEnvironmentSettings>, ApplicationPropertiesManager<DalsafenEnvironmentSettings>>();
            RegisterSingleton<IApplicationPropertiesManager<bool>, ApplicationPropertiesManager<bool>>();
            var mapperConfiguration = new MapperConfiguration(cfg =>
            {
                // As the HOS module configures it (009 PackageDependencies).
                cfg.ShouldMapMethod = method => false;
                cfg.AddProfile<Mobile.Modules.Inspect.Data.Sqlite.MappingProfile>();
            });
            RegisterSingleton<IMapper>(() => new Mapper(mapperConfiguration));
            RegisterSingleton<IAppInfoService, PhoneAppInfo>();
            RegisterSingleton(() => DispatchProxy.Create<IAuth0ClientFactory, PhoneAuth0ClientFactory>());
            GetInstance<IDalsafenEnvironmentManager>().ChangeDalsafenEnvironment(DalsafenEnvironment.Local, apiInstance);
        }

        private static string Documents => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        public string PhotoFolder => Path.Combine(Documents, "Photos");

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
                .Where(pair => pair.Contract != typeof(Shared.Mobile.Framework.Common.MessageHandler.IMessageHandler))
                .Where(pair => isMatching(new Context(pair.Contract, pair.Implementation)));
            var siLifestyle = lifestyle == Lifestyle.Singleton ? SimpleInjector.Lifestyle.Singleton : SimpleInjector.Lifestyle.Transient;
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
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
            SQLite.SQLiteAsyncConnection.ResetPool();
            foreach (var path in _newPaths)
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                else
                    File.Delete(path);
            }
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

            public System.Threading.Tasks.Task<IInstallationInfo> GetInstallationInfo() => System.Threading.Tasks.Task.FromResult<IInstallationInfo>(null);
        }

        /// <summary>
        /// The phone's sign-in client factory (001 provides it in the app), made at run time so that
        /// no type of this assembly names the sign-in package in its members (the container test
        /// loads this assembly without it).
        /// </summary>
        private class PhoneAuth0ClientFactory : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => new Auth0.OidcClient.Auth0Client((Auth0.OidcClient.Auth0ClientOptions)args[0]);
        }
    }
}
