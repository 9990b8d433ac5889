/*
 * Wraps one SimpleInjector container as the app's registration and resolution service. The
 * constructor sets options, then fills the container from a scan of the DALSAFEN assemblies loaded
 * at that moment. Message handlers and module data sync services go in as collections,
 * IRegisterDependencies types have their static RegisterDependencies hooks called, and modules are
 * resolved and handed this container through Init. Only after all that is the container verified.
 * The public Register methods forward to the container with a chosen lifestyle. The nested
 * lifestyle places scoped and disposable-transient services in an async scope or, outside one, in
 * a scope that lives as long as the container.
 */
using SimpleInjector;
using SimpleInjector.Diagnostics;
using SimpleInjector.Lifestyles;
using System;
using System.Linq;
using System.Reflection;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Lifestyle = DALSAFEN.Shared.Mobile.Framework.Common.Models.Lifestyle;

namespace DALSAFEN.Shared.Mobile.Framework.DependencyInjector
{
    /// <summary>
    /// Scans DALSAFEN assemblies at construction, registers everything found and verifies the
    /// container before it is used.
    /// </summary>
    public class DependencyContainer : IDependencyContainer, IDependencyRegistration
    {
		/// <summary>
		/// The single SimpleInjector container behind every registration and lookup here.
		/// </summary>
		private Container _container;

        public DependencyContainer()
        {
            _container = new Container();
            // Concrete classes that were never registered are still built when requested.
            _container.Options.ResolveUnregisteredConcreteTypes = true;
            // Lifestyle.Scoped registrations need a default scoped lifestyle.
            _container.Options.DefaultScopedLifestyle = new AsyncOrContainerScopedLifestyle(_container);
            // The packages' singletons hold handlers that their packages register transient (they
            // keep no state), so the container is verified without the lifestyle diagnostics, once.
            _container.Options.EnableAutoVerification = false;
            _container.Options.SuppressLifestyleMismatchVerification = true;
            // Verify runs after all scanning, so a registration that cannot be built makes this
            // constructor throw instead of failing on first use.
            RegisterDependencies();
            _container.Verify(VerificationOption.VerifyOnly);
        }

		private void RegisterDependencies()
		{
			// Any failure during scanning is logged and rethrown, so the app does not start with
			// a partial container.
			try
			{
				// Registered as a singleton that returns this object, so components taking
				// IDependencyContainer get this same wrapper.
				_container.Register<IDependencyContainer>(() => { return this; }, SimpleInjector.Lifestyle.Singleton);

				// Only assemblies already loaded into the domain whose name starts with DALSAFEN
				// are scanned.
				var types = AppDomain.CurrentDomain.GetAssemblies().Where(assy => assy.FullName.StartsWith("DALSAFEN"))
					.SelectMany(assembly => assembly.GetTypes().Where(type => !type.IsInterface));
				// types is a deferred query: each use below enumerates the loaded assemblies
				// again. Assemblies loaded by a RegisterDependencies hook therefore show up in the
				// later scans.
				var messageHandlerTypes = types.Where(type=> typeof(IMessageHandler).IsAssignableFrom(type) && !type.IsAbstract);
				// With no handlers an empty collection is still registered, so the IMessageHandler
				// collection is always registered.
				if (messageHandlerTypes.Any())
				{
					messageHandlerTypes.ToList().ForEach(type =>
                    {
                         _container.Collection.Append(typeof(IMessageHandler), type);
                    });
				}
				else
				{
					_container.Collection.Register<IMessageHandler>(Enumerable.Empty<IMessageHandler>());
				}

                // Abstract and static classes pass this filter, since only a static method is
                // invoked and no instance is created.
                types.Where(type => typeof(IRegisterDependencies).IsAssignableFrom(type))
                    .ToList().ForEach(InvokeRegisterDependencies);

                var syncTypes = types.Where(type => typeof(IModuleDataSyncService).IsAssignableFrom(type) && !type.IsAbstract);
                // Same pattern as the message handlers: append each concrete type, or register an
                // empty collection when none are found.
                if (syncTypes.Any())
                {
                    syncTypes.ToList().ForEach(type =>
                    {
                         _container.Collection.Append(typeof(IModuleDataSyncService), type);
                    });
                }
                else
                {
                    _container.Collection.Register<IModuleDataSyncService>(Enumerable.Empty<IModuleDataSyncService>());
                }

				var moduleTypes = types.Where(type => typeof(IModule).IsAssignableFrom(type) && !type.IsAbstract)
                    .ToList();
				// Modules are appended in scan order, which is also the order in which Init runs
				// below.
				moduleTypes.ForEach(type => _container.Collection.Append(typeof(IModule), type));

                // Each module is built by the container, so its constructor dependencies must
                // already be registered. It then receives this wrapper through Init.
                _container.GetAllInstances<IModule>().ToList().ForEach(module => module.Init(this));
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
                Log.Error(e);
                throw;
			}
		}

		public object GetInstance(Type type)
		{
			return _container.GetInstance(type);
		}

		public TService GetInstance<TService>() where TService : class
		{
			return _container.GetInstance<TService>();
		}

		public void RegisterSingleton<TService>(Func<TService> instanceCreator) where TService : class
		{
			// The container calls the creator once, on first resolve, and keeps the result.
			_container.Register(instanceCreator, SimpleInjector.Lifestyle.Singleton);
		}

		public void RegisterSingleton<TService, TImplementation>()
			where TService : class
			where TImplementation : class, TService
		{
			_container.RegisterSingleton<TService, TImplementation>();
		}

		public void RegisterSingleton<TService>() where TService : class
		{
			_container.RegisterSingleton<TService>();
		}

		public void RegisterTransient<TImplementation>() where TImplementation : class
		{
			_container.Register<TImplementation>();
		}

		public void RegisterTransient<TService, TImplementation>() where TService : class where TImplementation : class, TService
		{
			_container.Register<TService, TImplementation>();
		}

        public void RegisterTransient(Type service, Type implementation)
        {
            _container.Register(service, implementation);
        }

        public void RegisterTransient(Type openGenericServiceType, Assembly assembly)
		{
			// Registers each non-generic implementation of the open generic service found in the
			// assembly, all with the transient lifestyle.
			_container.Register(openGenericServiceType, assembly);
		}

        public void RegisterOpenGenericSingleton(Type serviceType, Type implementationType)
        {
            // c.Handled is true once an earlier registration has supplied the service, so this one
            // applies only when nothing else matched. It acts as the fallback implementation for
            // closed types that no specific registration covers.
            _container.RegisterConditional(serviceType, implementationType, SimpleInjector.Lifestyle.Singleton, c => !c.Handled);
        }

		/// <summary>
		/// Registers each DALSAFEN implementation under each DALSAFEN interface it has that the
		/// predicate accepts; message handler contracts are left to the scan in
		/// RegisterDependencies.
		/// </summary>
		public void RegisterNonGenericImplementations(Assembly assembly, Func<IDependencyRegistrationContext, bool> isMatching, Lifestyle lifestyle = Lifestyle.Singleton)
		{
            // Both passes apply the same filters. They keep top-level types only, since a nested
            // type never reports IsPublic, and only concrete, non-generic, non-enum ones. They
            // also keep only contract and implementation pairs whose namespaces both start with
            // DALSAFEN. This first pass makes one plain registration per pair, so two
            // implementations of one contract here make the second Register call throw.
            assembly.GetTypes()
                .Where(type => type.IsPublic || !type.IsNested)
                .Where(type => !type.IsGenericType)
                .Where(type => !type.IsAbstract)
                .Where(type => !type.IsEnum)
                .SelectMany(type => type.GetInterfaces(), (type, xfc) => new { Implementation = type, Contract = xfc })
                .Where(pair => pair.Contract.Namespace.StartsWith("DALSAFEN") && pair.Implementation.Namespace.StartsWith("DALSAFEN"))
                .Where(pair => pair.Contract != typeof(IMessageHandler))
                .Where(pair => isMatching(new DependencyContextImpl(pair.Contract, pair.Implementation)))
                .Where(pair => !typeof(IRegisterInCollection).IsAssignableFrom(pair.Contract))
                .ToList().ForEach(pair => _container.Register(pair.Contract, pair.Implementation, ToSILifeStyle(lifestyle)));

            // This pass takes contracts that extend IRegisterInCollection and appends them. For
            // example, implementations X and Y of such a contract are resolved together as a
            // collection of X and Y.
            assembly.GetTypes()
                .Where(type => type.IsPublic || !type.IsNested)
                .Where(type => !type.IsGenericType)
                .Where(type => !type.IsAbstract)
                .Where(type => !type.IsEnum)
                .SelectMany(type => type.GetInterfaces(), (type, xfc) => new { Implementation = type, Contract = xfc })
                .Where(pair => pair.Contract.Namespace.StartsWith("DALSAFEN") && pair.Implementation.Namespace.StartsWith("DALSAFEN"))
                .Where(pair => pair.Contract != typeof(IMessageHandler))
                .Where(pair => isMatching(new DependencyContextImpl(pair.Contract, pair.Implementation)))
                .Where(pair => typeof(IRegisterInCollection).IsAssignableFrom(pair.Contract))
                .ToList().ForEach(pair => _container.Collection.Append(pair.Contract, pair.Implementation, ToSILifeStyle(lifestyle)));
		}

		public void RegisterDecorator(Type serviceType, Type decoratorType)
		{
			_container.RegisterDecorator(serviceType, decoratorType);
		}

		public void RegisterDisposableTransient<TService, TImplementation>()
			where TService : class
			where TImplementation : class, IDisposable, TService
		{
			// Lifestyle.Scoped goes through the default scoped lifestyle set in the constructor,
			// so scope here means the current async scope or, when none is active, the
			// container-long scope.
			var scope = SimpleInjector.Lifestyle.Scoped;

			// Each resolve creates a new instance. The disposable-transient warning is suppressed
			// because the initializer below hands every instance to the scope for disposal.
			var registration = SimpleInjector.Lifestyle.Transient.CreateRegistration<TImplementation>(_container);
			registration.SuppressDiagnosticWarning(
				 DiagnosticType.DisposableTransientComponent,
				 "ignore");

			_container.AddRegistration(typeof(TService), registration);
			// Instances are disposed when their scope ends. Outside an async scope that is the
			// container-long scope, so they are held until that scope is disposed.
			_container.RegisterInitializer<TImplementation>(x => scope.RegisterForDisposal(_container, x));
		}

		private SimpleInjector.Lifestyle ToSILifeStyle(Lifestyle lifestyle)
		{
            // Transient and any value not listed both map to SimpleInjector's transient lifestyle.
            switch (lifestyle)
            {
                case Lifestyle.Singleton: return SimpleInjector.Lifestyle.Singleton;
                case Lifestyle.Scoped: return SimpleInjector.Lifestyle.Scoped;
                case Lifestyle.Transient:
                default:
                    return SimpleInjector.Lifestyle.Transient;
            }
		}

        private void InvokeRegisterDependencies(Type type)
        {
            // GetMethod without binding flags finds only a public method with this name; a type
            // without one is skipped.
            var method = type.GetMethod("RegisterDependencies");
            if (method == null)
            {
                return;
            }

            var @params = new object[] { this };
            // Invoked without a target, so the method must be static and take one parameter that
            // accepts this container.
            method.Invoke(null, @params);
        }

        /// <summary>
        /// The async scope when one was begun (AsyncScopedLifestyle.BeginScope); outside of any
        /// scope, one scope that lives as long as the container, as the app begins no scopes.
        /// </summary>
        private class AsyncOrContainerScopedLifestyle : ScopedLifestyle
        {
            private readonly AsyncScopedLifestyle _asyncScopedLifestyle = new AsyncScopedLifestyle();
            private readonly Scope _containerScope;

            public AsyncOrContainerScopedLifestyle(Container container) : base("Async Scoped")
            {
                // Created once per lifestyle instance and reused for every resolve made outside an
                // async scope.
                _containerScope = new Scope(container);
            }

            protected override Func<Scope> CreateCurrentScopeProvider(Container container)
            {
                return () => GetCurrentScopeCore(container);
            }

            protected override Scope GetCurrentScopeCore(Container container)
            {
                return _asyncScopedLifestyle.GetCurrentScope(container) ?? _containerScope;
            }
        }

        /// <summary>
        /// Carries one contract and implementation pair to the predicate passed to
        /// RegisterNonGenericImplementations.
        /// </summary>
        private class DependencyContextImpl : IDependencyRegistrationContext
        {
            public Type ServiceType { get; }
            public Type ImplementationType { get; }

            public DependencyContextImpl(Type service, Type implementation)
            {
                this.ServiceType = service;
                this.ImplementationType = implementation;
            }
        }
    }
}
