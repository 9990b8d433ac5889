/*
 * Registers this assembly's services with the dependency container in three steps: a fixed set of
 * singletons, then the query handlers, then a scan that registers each remaining non-generic
 * implementation in the assembly as scoped. The scan's filter keeps out the container's own
 * registration interface, the query handlers from the second step, and the interfaces listed as
 * ignored, so those are not registered a second time with a scoped lifetime.
 */
using System;
using System.Linq;
using DALSAFEN.Mobile.InTheField.Business.Security;
using DALSAFEN.Mobile.InTheField.Business.Services;
using DALSAFEN.Mobile.InTheField.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Security;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Shared.Mobile.Framework.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.Business
{
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            var thisAssembly = typeof(PackageDependencies).Assembly;

            // Interfaces the assembly scan must skip; five of them are bound as singletons just
            // below, and `ILogger` is excluded from the scan without being registered here.
            var interfacesToIgnore = new[]
            {
                typeof(ISecurityTokenRefresher),
                typeof(IServiceUriProvider),
                typeof(ILogger),
                typeof(ILoginService),
                typeof(IEmailLoginService),
                typeof(IAuthConfigService)
            };

            container.RegisterSingleton<ISecurityTokenRefresher, SecurityTokenRefresher>();
            container.RegisterSingleton<IServiceUriProvider, ServiceUriProvider>();
            container.RegisterSingleton<ILoginService, LoginService>();
            container.RegisterSingleton<IEmailLoginService, EmailLoginService>();
            container.RegisterSingleton<ICommandQueryRunner, CommandQueryRunner>();
            container.RegisterSingleton<IAuthConfigService, AuthConfigService>();
            container.RegisterSingleton<IApplicationPropertiesManager<LoginType?>, ApplicationPropertiesManager<LoginType?>>();

            container.RegisterQueryHandlers(thisAssembly, Lifestyle.Scoped);

            // Service types are kept only if they pass all three tests: not named like
            // `IRegisterDependencies`, not a query handler (already registered above), and not in
            // the ignore list.
            container.RegisterNonGenericImplementations(thisAssembly, ctx =>
                ctx.ServiceType.Name.Equals(typeof(IRegisterDependencies).Name) == false &&
                typeof(Shared.Mobile.Framework.Common.Queries.IQueryHandler).IsAssignableFrom(ctx.ServiceType) == false &&
                interfacesToIgnore.Contains(ctx.ServiceType) == false, Lifestyle.Scoped);
        }
    }
}
