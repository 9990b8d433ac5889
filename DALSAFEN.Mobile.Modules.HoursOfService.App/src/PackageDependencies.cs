/*
 * Wires this assembly's types into the dependency container. Application states are found by
 * reflection and each is bound to itself as transient. Services that block logout are scanned and
 * registered as singletons. A few view models and one service are then bound explicitly to their
 * interfaces.
 */
namespace DALSAFEN.Mobile.Modules.HoursOfService.App
{
    using System.Linq;
    using System.Reflection;
    using DALSAFEN.Mobile.Modules.HoursOfService.App.Services;
    using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels;
    using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Popups;
    using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs;
    using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
    using DALSAFEN.Mobile.Modules.HoursOfService.Common.ViewModels;
    using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
    using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
    using DALSAFEN.Shared.Mobile.Framework.Common.Models;
    using DALSAFEN.Shared.Mobile.Framework.Common.Services;

    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            var thisAssembly = typeof(PackageDependencies).Assembly;

            // Only non-abstract classes pass the filter, since interfaces and abstract bases
            // cannot be constructed. Any new IApplicationState class in this assembly is
            // registered without editing this method.
            thisAssembly.GetTypes()
                .Where(type => type.IsClass && !type.IsAbstract)
                .Where(type => typeof(IApplicationState).IsAssignableFrom(type))
                .ToList()
                .ForEach(type => container.RegisterTransient(type, type));

            // With the singleton lifestyle, every consumer of a matching service shares one
            // instance, so its state lasts as long as the container.
            container.RegisterNonGenericImplementations(thisAssembly,
                 ctx => typeof(IBlockLogoutWhenService).IsAssignableFrom(ctx.ServiceType), Lifestyle.Singleton);

            container.RegisterTransient<HOSMainTabbedViewModel>();
            container.RegisterTransient<IDisplayPendingEditRequestsViewModel, DisplayPendingEditRequestsViewModel>();
            container.RegisterTransient<ILoginCheckListService, LoginCheckListService>();
            container.RegisterTransient<ICoDriverViewModel, CoDriverTabViewModel>();
        }
    }
}
