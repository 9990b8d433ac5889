/*
 * Registers every concrete class in this assembly that implements IApplicationState as a transient
 * mapped to itself. It then registers the media plugin's shared current instance as a singleton
 * IMedia.
 */
using Plugin.Media;
using System.Linq;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;

namespace DALSAFEN.Mobile.Modules.Inspect.App
{
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            typeof(PackageDependencies).Assembly.GetTypes()
                .Where(type => type.IsClass && !type.IsAbstract)
                .Where(type => typeof(IApplicationState).IsAssignableFrom(type))
                .ToList().ForEach(type =>
                {
                    container.RegisterTransient(type, type);
                });

            // The factory returns CrossMedia.Current rather than constructing a new object.
            container.RegisterSingleton<Plugin.Media.Abstractions.IMedia>(() => Plugin.Media.CrossMedia.Current);
        }
    }
}
