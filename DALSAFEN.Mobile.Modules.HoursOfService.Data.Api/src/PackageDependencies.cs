/*
 * Registers the query and command handlers of this assembly with the dependency container, each
 * with a transient lifestyle.
 */
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.DependencyInjector;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Data.Api {
    public class PackageDependencies : IRegisterDependencies {
        public static void RegisterDependencies(IDependencyRegistration container) {
            // The assembly that holds PackageDependencies is passed to both registrations.
            var currAssy = typeof(PackageDependencies).Assembly;

            container.RegisterQueryHandlers(currAssy, Lifestyle.Transient);
            container.RegisterCommandHandlers(currAssy, Lifestyle.Transient);
        }
    }
}
