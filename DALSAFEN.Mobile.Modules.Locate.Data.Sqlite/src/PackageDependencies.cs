/*
 * Registers this data layer with the dependency container: the connection provider, the local
 * query and command handlers found in this assembly, and the synchronous device status service.
 */
using SQLite;
using System.Reflection;
using DALSAFEN.Mobile.Modules.Locate.Common.Services;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.Connections;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.QueryHandlers;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite
{
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            // Because the registration is transient, each resolve produces a new provider object.
            container.RegisterTransient<IDbConnectionProvider, DbConnectionProvider>();

            var assembly = typeof(PackageDependencies).Assembly;
            // Passes the open generic handler interface together with this assembly instead of
            // naming each handler type, so the internal handler classes here are picked up from
            // the assembly.
            container.RegisterTransient(typeof(ILocalQueryHandler<,>), assembly);
            container.RegisterTransient(typeof(ILocalCommandHandler<>), assembly);
            container.RegisterTransient<ISynchronousDeviceStatusService, SynchronousDeviceStatusService>();
        }
    }
}
