/*
 * Registers this assembly's implementations with the dependency container at startup.
 */
using System;
using System.Linq;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Mobile.Modules.Inspect.Common
{
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            var OUR_ASSEMBLY = typeof(PackageDependencies).Assembly;
            // Registrations whose service type is one of these four marker interfaces are skipped,
            // so commands, messages, queries and this registrar are not resolved as services.
            var doNotRegisterClasses = new Type[] {
                typeof(IRegisterDependencies),
                typeof(ICommand),
                typeof(IMessage),
                typeof(IQuery)
            };
            // Every other non-generic implementation is registered as a singleton, so one shared
            // instance is resolved; implementations must tolerate sharing.
            container.RegisterNonGenericImplementations(
                OUR_ASSEMBLY,
                ctx => !doNotRegisterClasses.Contains(ctx.ServiceType),
                Lifestyle.Singleton
            );
        }
    }
}
