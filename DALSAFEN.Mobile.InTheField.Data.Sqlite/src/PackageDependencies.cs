/*
 * Registers this package's services with the dependency container: the connection provider, plus
 * the local query and command handlers found in this assembly through their open generic
 * interfaces.
 */
using System.Reflection;

using DALSAFEN.Mobile.InTheField.Data.Sqlite.Connections;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;

namespace DALSAFEN.Mobile.InTheField.Data.Sqlite
{
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            // As a transient registration, each resolution gets its own cached connection, while
            // the table locks stay shared.
            container.RegisterTransient<IDbConnectionProvider, DbConnectionProvider>();
            var localAssembly = typeof(PackageDependencies).Assembly;
            container.RegisterTransient(typeof(Shared.Mobile.Framework.Common.Queries.ILocalQueryHandler<,>), localAssembly);
            container.RegisterTransient(typeof(Shared.Mobile.Framework.Common.Commands.ILocalCommandHandler<>), localAssembly);
        }
    }
}
