/*
 * Registers the query and command handlers found in this assembly with the dependency container.
 */
using System.Reflection;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.DependencyInjector;

namespace DALSAFEN.Mobile.InTheField.Data.Api
{
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            // The assembly is taken from this class, so the scans below cover the assembly these
            // handlers are declared in.
            var stacksAssembly = typeof(PackageDependencies).Assembly;

            // Transient gives each resolution its own handler instance.
            container.RegisterQueryHandlers(stacksAssembly, Shared.Mobile.Framework.Common.Models.Lifestyle.Transient);
            // Command handlers get the same transient lifestyle as query handlers.
            container.RegisterCommandHandlers(stacksAssembly, Shared.Mobile.Framework.Common.Models.Lifestyle.Transient);
        }
    }
}
