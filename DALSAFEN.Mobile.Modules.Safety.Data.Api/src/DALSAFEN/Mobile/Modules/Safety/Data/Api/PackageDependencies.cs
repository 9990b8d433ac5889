/*
 * Registers this assembly's query and command handlers with the dependency container. Each handler
 * is registered with a single shared lifetime.
 */
using System.Reflection;
using Xamarin.CommunityToolkit.Initializer;
using DALSAFEN.Mobile.Modules.Safety.Data.Api.QueryHandlers;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.DependencyInjector;

namespace DALSAFEN.Mobile.Modules.Safety.Data.Api
{
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            var assembly = typeof(PackageDependencies).Assembly;

            // Singleton lifetime means each handler instance serves every query, so handlers must
            // not keep per-call state in fields.
            container.RegisterQueryHandlers(assembly, Lifestyle.Singleton);
            container.RegisterCommandHandlers(assembly, Lifestyle.Singleton);
        }
    }
}
