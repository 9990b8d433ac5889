/*
 * Registers every query and command handler found in this assembly with a scoped lifestyle. It
 * then wraps the online query handlers in NetworkAccessDecorator.
 */
using DALSAFEN.Mobile.Modules.Inspect.Data.Api.QueryHandlers;
using DALSAFEN.Mobile.Modules.Inspect.Data.Api.QueryHandlers.Decorators;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;
using DALSAFEN.Shared.Mobile.Framework.DependencyInjector;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Api
{
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            var assembly = typeof(PackageDependencies).Assembly;
            container.RegisterQueryHandlers(assembly, Lifestyle.Scoped);
            container.RegisterCommandHandlers(assembly, Lifestyle.Scoped);

            // Because the decorator is registered against the open generic interface, it applies
            // to every closed IOnlineQueryHandler type the container resolves.
            container.RegisterDecorator(typeof(IOnlineQueryHandler<,>), typeof(NetworkAccessDecorator<,>));
        }
    }
}
