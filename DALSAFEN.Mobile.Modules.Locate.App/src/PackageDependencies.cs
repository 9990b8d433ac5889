/*
 * Registers this module's types with the container. Every concrete class in this assembly that
 * implements IApplicationState is found by reflection and registered as transient under its own
 * type. After that come a transient battery info and two singletons for geolocation and the
 * location source.
 */
using System.Linq;
using DALSAFEN.Mobile.Modules.Locate.App.Services;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Locate.App
{
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            // States are generally transient, module's init can be used for singletons
            typeof(PackageDependencies).Assembly.GetTypes()
                    .Where(type => type.IsClass && !type.IsAbstract)
                    .Where(type => typeof(IApplicationState).IsAssignableFrom(type))
                    .ToList()
                    .ForEach(type => {
                        // Registered under its own concrete type, so callers resolve the class
                        // itself and receive a new instance each time.
                        container.RegisterTransient(type, type);
                    })
                    ;

            // Transient, so every resolution builds a fresh battery info object.
            container.RegisterTransient<IBatteryInfo, DALSAFEN.Mobile.Modules.Locate.App.Models.BatteryInfo>();
            container.RegisterSingleton<IXamarinEssentialsGeolocationService, XE_GeolocationServiceWrapper>();
            // The position source runs in the background for the whole app; one instance.
            container.RegisterSingleton<ILocationSourceService, XamarinEssentialsLocationSourceService>();
        }
    }
}
