/*
 * Registers this assembly's types with the dependency container. Query and command handlers are
 * registered first, all as transient. Every other implementation found by the bulk step is then
 * registered as transient, except handler service types and four listed interfaces. Four closed
 * types are finally registered as singletons, two of them the throttle and movement-state services
 * that the skip list keeps out of the bulk step.
 */
using System;
using System.Linq;
using System.Reflection;
using DALSAFEN.Mobile.Modules.Locate.Business.Models;
using DALSAFEN.Mobile.Modules.Locate.Business.Services;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Locate.Business
{
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            Assembly assembly = typeof(PackageDependencies).Assembly;
            container.RegisterQueryHandlers(assembly, Lifestyle.Transient);
            container.RegisterCommandHandlers(assembly, Lifestyle.Transient);

            //register all none generic types except some
            var interfacesToSkip = new[] { 
                typeof(IRegisterDependencies),
                typeof(Shared.Mobile.Framework.Common.Services.IModuleDataSyncService),
                typeof(IThrottleGpsService),
                typeof(IInferMovementStateService)
            };

            // A type is registered for a service type only if that service type is not assignable
            // to IQueryHandler or ICommandHandler (those are covered above) and is not in
            // interfacesToSkip. Contains is an exact match, so interfaces derived from a skipped
            // one are not skipped.
            container.RegisterNonGenericImplementations(assembly,
                                                        ctx => !typeof(IQueryHandler).IsAssignableFrom(ctx.ServiceType) &&
                                                               !typeof(ICommandHandler).IsAssignableFrom(ctx.ServiceType) &&
                                                               !interfacesToSkip.Contains(ctx.ServiceType),
                                                        Lifestyle.Transient);

            // Each closed generic properties manager is a singleton, so every consumer of the same
            // type argument shares one instance.
            container.RegisterSingleton<IApplicationPropertiesManager<PushRegistryInfo>, ApplicationPropertiesManager<PushRegistryInfo>>();
            container.RegisterSingleton<IApplicationPropertiesManager<DomainEnrollmentPairStatus>, ApplicationPropertiesManager<DomainEnrollmentPairStatus>>();
            // These two are in interfacesToSkip, so they get only this singleton registration and
            // not a second, transient one from the bulk step.
            container.RegisterSingleton<IThrottleGpsService, ThrottleGpsService>();
            container.RegisterSingleton<IInferMovementStateService, InferMovementStateService>();
        }
    }
}
