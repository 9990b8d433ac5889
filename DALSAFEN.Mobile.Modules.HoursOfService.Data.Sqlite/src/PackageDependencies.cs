using System.Reflection;
using DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.Connections;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite
{
    public class PackageDependencies : IRegisterDependencies
    {
        /// <summary>
        /// Registers the connection provider once (one connection and one set of table locks for
        /// the module) and the local query and command handlers transient.
        /// </summary>
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            container.RegisterSingleton<IDbConnectionProvider, DbConnectionProvider>();

            var thisAssembly = typeof(PackageDependencies).Assembly;

            // Only this assembly is passed for the handler lookup.
            container.RegisterTransient(typeof(ILocalQueryHandler<,>), thisAssembly);
            container.RegisterTransient(typeof(ILocalCommandHandler<>), thisAssembly);
        }
    }
}
