/*
 * Wires the Hours of Service business module into the dependency container. A reflective scan
 * registers most service types in this assembly as transient. Query and command handlers are
 * registered separately as scoped. A skip list keeps chosen service types out of the scan, so the
 * explicit singleton and transient registrations further down set their lifetime. The method ends
 * by building one AutoMapper configuration from profile classes in loaded assemblies and
 * registering IMapper as a singleton over it.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.QueryHandlers;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.DomainModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Business.Services;
using DALSAFEN.Shared.HoursOfService.Business.Services;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Business
{
    /// <summary>
    /// Holds the module's registration logic in one static method that receives the container, so
    /// the order of statements inside it is the order the container sees.
    /// </summary>
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            // Only types defined in this assembly are candidates for the scan and the handler
            // registrations below, so handlers or services in other assemblies are not picked up
            // here.
            var implementationAssembly = typeof(PackageDependencies).Assembly;
            // Service types the scan must skip. Matching is exact Type equality on the service
            // type, so IDataSyncService<IDutyDay> skips only that closed generic and not
            // IDataSyncService with other arguments. A listed class matches only when it is itself
            // the service type. Many of these get an explicit lifetime further down.
            var doNotRegisterClasses = new[]
            {
                typeof(IRegisterDependencies),
                typeof(IModuleDataSyncService),
                typeof(IVehicleContextService),
                typeof(IDriverContextService),
                typeof(ICriticalSectionManager),
                typeof(AppPropertiesGetStateListQueryHandler),
                typeof(IHasGuid),
                typeof(IDutyStatusMonitoringService),
                typeof(IHosRulesService),
                typeof(IDriverLogEntry),
                typeof(IBaseDriverLogService),
                typeof(IDriverLogService),
                typeof(ICoDriverLogService),
                typeof(IStatusEvent),
                typeof(IHosRuleException),
                typeof(IHosDateContext),
                typeof(IDutyDayService),
                typeof(IVehicleGatewayDataService),
                typeof(IDataSyncService<IDutyDay>),
                typeof(ILocalDriverLogEntry),
                typeof(ISyncModel),
                typeof(IPurgeHistoryService),
                typeof(IDriveTimeService),
                typeof(IVehicleHistoryEntry),
                typeof(IMotorCarrierVehicleListService),
                typeof(ILocationDescriptionService),
                typeof(IEngineControlModuleReading),
                typeof(IHosVehicleLocation),
                typeof(IECM_LogService),
            };
            // Registers each remaining service type as transient. The IsAssignableFrom checks drop
            // any service type deriving from IQueryHandler or ICommandHandler, so those are left
            // to the scoped registrations that follow instead of being registered twice with
            // different lifetimes.
            container.RegisterNonGenericImplementations(
                implementationAssembly,
                ctx =>
                    !typeof(IQueryHandler).IsAssignableFrom(ctx.ServiceType)
                    && !typeof(ICommandHandler).IsAssignableFrom(ctx.ServiceType)
                    && !doNotRegisterClasses.Contains(ctx.ServiceType), Lifestyle.Transient);

            // Scoped handlers are shared within one scope, and a new scope gets new instances.
            container.RegisterQueryHandlers(implementationAssembly, Lifestyle.Scoped);
            container.RegisterCommandHandlers(implementationAssembly, Lifestyle.Scoped);

            // Singletons for services and managers
            container
                .RegisterSingleton<IApplicationPropertiesManager<DatedCache<List<DisplayNameAndId>>>, ApplicationPropertiesManager<DatedCache<List<DisplayNameAndId>>>>();
            // Each closed ApplicationPropertiesManager type is a separate singleton, so the
            // manager for DomainMotorCarrier and the one for ushort are distinct instances.
            container.RegisterSingleton<IApplicationPropertiesManager<DomainMotorCarrier>, ApplicationPropertiesManager<DomainMotorCarrier>>();
            container.RegisterSingleton<IApplicationPropertiesManager<DateTimeOffset?>, ApplicationPropertiesManager<DateTimeOffset?>>();
            container.RegisterSingleton<IApplicationPropertiesManager<ushort>, ApplicationPropertiesManager<ushort>>();
            container.RegisterSingleton<IApplicationPropertiesManager<IntermediateDrivingCheckHistory>, ApplicationPropertiesManager<IntermediateDrivingCheckHistory>>();
            // These service types are on the skip list, so this is their only registration in this
            // method and each resolves to one instance.
            container.RegisterSingleton<IVehicleContextService, VehicleContextService>();
            container.RegisterSingleton<IDriverContextService, DriverContextService>();
            container.RegisterSingleton<IDutyStatusMonitoringService, DutyStatusMonitoringService>();
            container.RegisterSingleton<IHosRulesService, HosRulesService>();
            container.RegisterSingleton<IHosCalculationService, HosCalculationService>();
            container.RegisterSingleton<IDriverLogEditService, DriverLogEditService>();
            container.RegisterSingleton<IHosDateContext, HosDateContext>();
            container.RegisterSingleton<IDutyExceptionDefinitionService, DutyExceptionDefinitionService>();
            container.RegisterSingleton<IVehicleGatewayDataService, VehicleGatewayDataService>();
            container.RegisterSingleton<IDutyDayService,DutyDayService>();
            container.RegisterSingleton<ICriticalSectionManager, SemaphoreSlimCriticalSectionManager>();
            container.RegisterSingleton<IMotorCarrierVehicleListService, MotorCarrierVehicleListService>();
            container.RegisterSingleton<ILocationDescriptionService, LocationDescriptionService>();
            // One ECM log for the app: the Bluetooth monitor factory (a singleton) writes to it.
            container.RegisterSingleton<IECM_LogService, ECM_LogService>();

            // These are skipped by the scan but are still transient, so each resolution creates a
            // new instance.
            container.RegisterTransient<IDriveTimeService, DriveTimeService>();
            container.RegisterTransient<IDriverLogService, DriverLogService>();
            container.RegisterTransient<ICoDriverLogService, CoDriverLogService>();

            //Automapper
            var profileType = typeof(Profile);
            // Profiles come from every loaded assembly whose name starts with "DALSAFEN", not just
            // this one. An assembly that is not yet loaded when this runs contributes no profiles.
            // GetTypes can throw if an assembly has types that fail to load.
            var profileTypes = AppDomain.CurrentDomain.GetAssemblies().Where(s => s.FullName.StartsWith("DALSAFEN"))
                .SelectMany(s => s.GetTypes())
                .Where(p => profileType.IsAssignableFrom(p) && p.IsClass);

            // The configuration is built once and shared. Each resolved IMapper wraps this same
            // configuration.
            // Source methods are not mapped: looking them up makes this AutoMapper version bind the
            // generic System.Linq methods, which fails on current .NET.
            var config = new MapperConfiguration(cfg =>
            {
                cfg.ShouldMapMethod = method => false;
                // profileTypes is a lazy LINQ query, so the assembly scan runs here, when the
                // configuration lambda executes, and not where the query is declared. AutoMapper's
                // own Profile base class is not in a DALSAFEN-prefixed assembly, so it is never
                // added itself; only classes deriving from it there are.
                foreach (var type in profileTypes)
                    cfg.AddProfile(type);
            });

            container.RegisterSingleton<IMapper>(() => new Mapper(config));
        }
    }
}
