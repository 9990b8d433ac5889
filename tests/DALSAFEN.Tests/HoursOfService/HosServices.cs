using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AutoMapper;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using SimpleInjector;
using Lifestyle = DALSAFEN.Shared.Mobile.Framework.Common.Models.Lifestyle;

namespace DALSAFEN.Tests.HoursOfService
{
    /// <summary>
    /// The hours-of-service packages joined as the app's container joins them: each package's own
    /// RegisterDependencies, and one AutoMapper configuration of their profiles, on the phone's
    /// headless Xamarin.Forms platform. The module's database file is removed on Dispose when this
    /// run created it.
    /// </summary>
    internal sealed class HosServices : IDependencyRegistration, IDependencyContainer, IDisposable
    {
        private readonly Container _container = new Container();
        private readonly string _database;
        private readonly bool _newDatabase;

        public HosServices(params Action<IDependencyRegistration>[] packages) : this(new[] { typeof(Mobile.Modules.HoursOfService.Data.Sqlite.PackageDependencies).Assembly }, packages)
        {
        }

        /// <param name="profileAssemblies">The assemblies whose AutoMapper profiles the mapper holds.</param>
        public HosServices(Assembly[] profileAssemblies, params Action<IDependencyRegistration>[] packages)
        {
            Support.HeadlessForms.Init();
            _database = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "dalsafen.hoursofservice.db3");
            _newDatabase = !File.Exists(_database);
            _container.Options.ResolveUnregisteredConcreteTypes = true;
            _container.Options.AllowOverridingRegistrations = true;
            _container.Options.EnableAutoVerification = false;
            _container.Options.DefaultScopedLifestyle = new SimpleInjector.Lifestyles.AsyncScopedLifestyle();
            _container.RegisterInstance<IDependencyContainer>(this);
            foreach (var register in packages)
                register(this);
            var config = new MapperConfiguration(cfg => { cfg.ShouldMapMethod = m => false; cfg.AddMaps(profileAssemblies); }); // as 009's PackageDependencies configures it
            _container.RegisterInstance<IMapper>(new Mapper(config));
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

        /// <summary>The same pairs as the app's container registers (DALSAFEN contracts, minus message handlers, which the app collects by scanning).</summary>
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

        /// <summary>A collection the app's container gathers by scanning (message handlers, modules).</summary>
        public void RegisterCollection<TService>(params Type[] implementations) where TService : class => _container.Collection.Register<TService>(implementations);

        public void Dispose()
        {
            SQLite.SQLiteAsyncConnection.ResetPool();
            if (_newDatabase)
                File.Delete(_database);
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
    }
}
