using System;
using System.Linq;
using System.Reflection;
using DALSAFEN.Mobile.InTheField.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Tests.Support;
using SimpleInjector;
using Lifestyle = DALSAFEN.Shared.Mobile.Framework.Common.Models.Lifestyle;

namespace DALSAFEN.Tests.InTheField
{
    /// <summary>
    /// The in-the-field services joined as the app's container joins them: each package's own
    /// RegisterDependencies (framework 029, 003, 005, 006, and 017's local user/company cache), plus
    /// the phone's pieces (app info, sign-in client factory), set to the Local environment (the stub
    /// server), on the phone's headless Xamarin.Forms platform with a running Application (device
    /// folder in the temp folder: HeadlessForms).
    /// </summary>
    internal sealed class InTheFieldServices : IDependencyRegistration, IDependencyContainer
    {
        private readonly Container _container = new Container();

        public InTheFieldServices(int apiInstance)
        {
            HeadlessForms.Init();
            _container.Options.ResolveUnregisteredConcreteTypes = true;
            _container.Options.AllowOverridingRegistrations = true;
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
            RegisterSingleton<IApplicationPropertiesManager<DalsafenEnvironmentSettings>, ApplicationPropertiesManager<DalsafenEnvironmentSettings>>();
            RegisterSingleton<IAppInfoService, PhoneAppInfo>();
            _container.RegisterInstance(DispatchProxy.Create<IAuth0ClientFactory, PhoneAuth0ClientFactory>());
            GetInstance<IDalsafenEnvironmentManager>().ChangeDalsafenEnvironment(DalsafenEnvironment.Local, apiInstance);
        }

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
            // Scoped: one per container, as the app's container scope gives outside an async scope.
            var siLifestyle = lifestyle == Lifestyle.Transient ? SimpleInjector.Lifestyle.Transient : SimpleInjector.Lifestyle.Singleton;
            foreach (var pair in pairs)
            {
                if (typeof(IRegisterInCollection).IsAssignableFrom(pair.Contract))
                    _container.Collection.Append(pair.Contract, pair.Implementation, siLifestyle);
                else
                    _container.Register(pair.Contract, pair.Implementation, siLifestyle);
            }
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
        /// The phone's sign-in client factory (001 has it in the app). A proxy rather than a class
        /// implementing the 004 contract, so this test assembly's types load where 004 is absent (the
        /// framework container test scans it in a framework-only load context).
        /// </summary>
        public class PhoneAuth0ClientFactory : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => new Auth0.OidcClient.Auth0Client((Auth0.OidcClient.Auth0ClientOptions)args[0]);
        }
    }
}
