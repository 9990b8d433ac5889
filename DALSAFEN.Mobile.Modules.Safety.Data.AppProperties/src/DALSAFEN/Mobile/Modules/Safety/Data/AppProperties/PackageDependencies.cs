/*
 * Registers this assembly's local query handlers and save command handlers with the dependency
 * container.
 */
using System.Reflection;
using DALSAFEN.Mobile.Modules.Safety.Data.AppProperties.QueryHandlers;
using DALSAFEN.Mobile.Modules.Safety.Data.AppProperties.CommandHandlers;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Safety.Data.AppProperties
{
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            var assembly = typeof(PackageDependencies).Assembly;

            // Passes the open generic interface together with this assembly, so the container, not
            // this method, finds the implementing types. Each one is registered as transient.
            container.RegisterTransient(typeof(ILocalQueryHandler<,>), assembly);
            container.RegisterTransient(typeof(ISaveEntityCommandHandler<,>), assembly);
        }
    }
}
