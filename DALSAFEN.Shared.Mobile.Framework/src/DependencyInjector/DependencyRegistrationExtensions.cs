/*
 * Shortcuts that register an assembly's command or query handlers through
 * RegisterNonGenericImplementations, with singleton as the default lifestyle. The predicate
 * accepts only contracts derived from ICommandHandler or IQueryHandler, never the base interface
 * itself. So a class implementing ISaveHandler, where ISaveHandler extends ICommandHandler, is
 * registered under ISaveHandler only.
 */
using System.Reflection;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Queries;

namespace DALSAFEN.Shared.Mobile.Framework.DependencyInjector
{
    public static class DependencyRegistrationExtensions
    {
        public static void RegisterCommandHandlers(this IDependencyRegistration container, Assembly assembly, Lifestyle lifestyle = Lifestyle.Singleton)
        {
            container.RegisterNonGenericImplementations(assembly, (ctx) =>
            {
                return ctx.ServiceType != typeof(ICommandHandler)
                        && typeof(ICommandHandler).IsAssignableFrom(ctx.ServiceType);
            }, lifestyle);
        }

        public static void RegisterQueryHandlers(this IDependencyRegistration container, Assembly assembly, Lifestyle lifestyle = Lifestyle.Singleton)
        {
            container.RegisterNonGenericImplementations(assembly, (ctx) =>
            {
                return ctx.ServiceType != typeof(IQueryHandler)
                        && typeof(IQueryHandler).IsAssignableFrom(ctx.ServiceType);
            }, lifestyle);
        }
    }
}
