using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Common.Security;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.GraphQL;
using DALSAFEN.Shared.Mobile.Framework.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.RestClient;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;

namespace DALSAFEN.Shared.Mobile.Framework
{
    /// <summary>
    /// The framework's own services and handlers. They are singletons: the state machine, the
    /// session and the clients they hand out are shared by the whole app.
    /// </summary>
    public class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            var thisAssembly = typeof(PackageDependencies).Assembly;

            container.RegisterSingleton<IViewModelFactory, ViewModelFactory>();
            container.RegisterSingleton<IViewFactory, ViewFactory>();
            container.RegisterSingleton<IPopUpService, PopUpService>();
            container.RegisterSingleton<IPopupNavigation>(() => PopupNavigation.Instance);
            container.RegisterSingleton<IApplicationPropertiesManager<SecurityContext>, ApplicationPropertiesManager<SecurityContext>>();
            container.RegisterSingleton<ISecurityContextAccessor, SecurityContextAccessor>();
            container.RegisterSingleton<IRestClientFactory, RestClientFactory>();
            container.RegisterSingleton<IGraphQLClientFactory, GraphQLClientFactory>();
            container.RegisterSingleton<INetworkAccessAccessor, NetworkAccessAccessor>();
            container.RegisterSingleton<IPermissionManager, XamarinEssentialsPermissionManager>();
            container.RegisterSingleton<IHashService, SHA512HashService>();
            container.RegisterSingleton<ISecureStorage, XamarinEssentialsSecureStorage>();
            container.RegisterSingleton<IConfigurationService, ConfigurationService>();
            container.RegisterSingleton<IUserService, UserService>();
            container.RegisterSingleton<IDalsafenEnvironmentManager, DalsafenEnvironmentManager>();
            container.RegisterSingleton<IAppVersionStatusService, AppVersionStatusService>();
            container.RegisterSingleton<IInstallationInfoService, InstallationInfoService>();
            container.RegisterSingleton<ILocationTrackingManagerService, LocationTrackingModuleManagerService>();
            container.RegisterSingleton<IMessageDispatcher, BaseMessageDispatcher>();
            container.RegisterSingleton<ILogger, Logger>();

            container.RegisterQueryHandlers(thisAssembly, Lifestyle.Singleton);
            container.RegisterCommandHandlers(thisAssembly, Lifestyle.Singleton);
        }
    }
}
