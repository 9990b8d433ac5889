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
    /// RegisterDependencies, and one AutoMapper configuration of their profiles. The module's
    /// database file is removed on Dispose when this run created it.
    /// </summary>
    internal sealed class HosServices : IDependencyRegistration, IDependencyContainer, IDisposable
    {
        private static readonly string Database = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "dalsafen.hoursofservice.db3");
        private readonly Container _container = new Container();
        private readonly bool _newDatabase = !File.Exists(Database);

        public HosServices(params Action<IDependencyRegistration>[] packages)
        {
            _container.Options.ResolveUnregisteredConcreteTypes = true;
            _container.Options.AllowOverridingRegistrations = true;
            _container.Options.EnableAutoVerification = false;
            _container.Options.DefaultScopedLifestyle = new SimpleInjector.Lifestyles.AsyncScopedLifestyle();
            _container.RegisterInstance<IDependencyContainer>(this);
            foreach (var register in packages)
                register(this);
            var profiles = new[] { typeof(Mobile.Modules.HoursOfService.Data.Sqlite.PackageDependencies).Assembly };
            var config = new MapperConfiguration(cfg => { cfg.ShouldMapMethod = m => false; cfg.AddMaps(profiles); }); // as 009's PackageDependencies configures it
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

        public void RegisterNonGenericImplementations(Assembly assembly, Func<IDependencyRegistrationContext, bool> isMatching, Lifestyle lifestyle = Lifestyle.Singleton)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            SQLite.SQLiteAsyncConnection.ResetPool();
            if (_newDatabase)
                File.Delete(Database);
        }
    }
}
