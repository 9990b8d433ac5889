/*
 * Registration contract for a dependency container. It offers singleton and transient
 * registrations by generic type, by instance factory, by Type pair, and by open generic type. It
 * also covers registering types found in an assembly, registering decorators, and registering
 * transient implementations that must be disposable.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using System.Reflection;

namespace DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector
{
    public interface IDependencyRegistration
    {
        void RegisterSingleton<TService>() where TService : class;
        void RegisterSingleton<TService>(Func<TService> instanceCreator) where TService : class;
        void RegisterSingleton<TService, TImplementation>() where TService : class where TImplementation : class, TService;
        void RegisterTransient<TImplementation>() where TImplementation : class;
        void RegisterTransient<TService, TImplementation>() where TService : class where TImplementation : class, TService;
        void RegisterTransient(Type service, Type implementation);
        /// <summary>
        /// Registers transient implementations of an open generic service type that are found in
        /// the given assembly.
        /// </summary>
        void RegisterTransient(Type openGenericServiceType, Assembly assembly);
        void RegisterOpenGenericSingleton(Type serviceType, Type implementationType);
        /// <summary>
        /// Registers the assembly's non-generic implementations that the isMatching predicate
        /// accepts for a service and implementation pair. Their lifestyle defaults to Singleton.
        /// </summary>
        void RegisterNonGenericImplementations(Assembly assembly, Func<IDependencyRegistrationContext, bool> isMatching, Lifestyle lifestyle = Lifestyle.Singleton);
        /// <summary>
        /// The IDisposable constraint is enforced at compile time on TImplementation.
        /// </summary>
        void RegisterDisposableTransient<TService, TImplementation>() where TService : class where TImplementation : class, IDisposable, TService;
        void RegisterDecorator(Type serviceType, Type decoratorType);
    }
}
