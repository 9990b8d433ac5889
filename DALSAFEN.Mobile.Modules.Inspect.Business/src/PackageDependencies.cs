/*
 * Registers the module's services with the container. The context accessor is registered
 * explicitly as a singleton; then every non-generic implementation in this assembly is registered
 * as a singleton unless its service type is excluded. Finally, a transient properties manager is
 * registered for the AssetRefresh model.
 */
using System.Linq;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Mobile.Modules.Inspect.Business.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.Business
{
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            var assembly = typeof(PackageDependencies).Assembly;

            // Types are matched by simple name. IInspectContextAccessor is excluded because it is
            // registered explicitly just below, which avoids a second registration.
            string[] doNotRegisterClasses =
            {
                nameof(IRegisterDependencies),
                nameof(IInspectContextAccessor),
                nameof(IModuleDataSyncService)
            };
            
            container.RegisterSingleton<IInspectContextAccessor, InspectContextAccessor>();

            container.RegisterNonGenericImplementations(
                assembly,
                ctx => !doNotRegisterClasses.Contains(ctx.ServiceType.Name),
                Lifestyle.Singleton);

            container.RegisterTransient<IApplicationPropertiesManager<Models.AssetRefresh>, ApplicationPropertiesManager<Models.AssetRefresh>>();
        }
    }
}
