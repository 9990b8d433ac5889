/*
 * Registers the SQLite data layer's services with the dependency container. It registers a
 * database connection provider and the local query and command handlers from this assembly, all as
 * transient services.
 */
using System.Reflection;
using DALSAFEN.Mobile.Modules.Inspect.Common;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.Connections;
using DALSAFEN.Shared.Mobile.Framework.Common;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite
{
    /// <summary>
    /// Represents the package's dependencies for packages to use
    /// </summary>
    public class PackageDependencies : IRegisterDependencies
    {
        /// <summary>
        /// Gets the module package's dependencies.
        /// </summary>
        /// <param name="container">The container.</param>
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            // Transient registration hands out a new provider for each resolve.
            container.RegisterTransient<IDbConnectionProvider, DbConnectionProvider>();

            // Handlers are looked up in the assembly that holds this class.
            var assembly = typeof(PackageDependencies).Assembly;

            // The open generic interface is passed with the assembly, so query handlers do not
            // have to be listed one by one.
            container.RegisterTransient(typeof(ILocalQueryHandler<,>), assembly);
            // Command handlers are registered the same way, with one type parameter.
            container.RegisterTransient(typeof(ILocalCommandHandler<>), assembly);
        }
    }
}
