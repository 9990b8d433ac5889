/*
 * Registers the safety score card service with the dependency container, so code that asks for
 * IScoreCardService is given a ScoreCardService.
 */
using DALSAFEN.Mobile.Modules.Safety.Business.Services;
using DALSAFEN.Mobile.Modules.Safety.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using Xamarin.CommunityToolkit.Initializer;

namespace DALSAFEN.Mobile.Modules.Safety.Business
{
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            container.RegisterTransient<IScoreCardService, ScoreCardService>();
        }
    }
}
