/*
 * Registers the app's view models, services, state machine, shell and MQTT helpers with the
 * dependency container, then starts logging. Types are bound either as singletons or as
 * transients, and several are bound to an interface so that consumers resolve the abstraction
 * rather than the concrete class. The logging call comes last and is not a container registration.
 */
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;

using Rg.Plugins.Popup;

using DALSAFEN.Mobile.InTheField.App.Services;
using DALSAFEN.Mobile.InTheField.App.StateMachines;
using DALSAFEN.Mobile.InTheField.App.States;
using DALSAFEN.Mobile.InTheField.App.ViewModels;
using DALSAFEN.Mobile.InTheField.Business.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.BLE;
using DALSAFEN.Mobile.Modules.HoursOfService.Business;
using DALSAFEN.Mobile.Modules.Inspect.Business;
using DALSAFEN.Mobile.Modules.Locate.Business;
using DALSAFEN.Mobile.Modules.Safety.App;
using DALSAFEN.Mobile.Modules.Safety.Business;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Shared.Mobile.Framework.Navigation;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.MQTT;

namespace DALSAFEN.Mobile.InTheField.App
{
    internal class PackageDependencies : IRegisterDependencies
    {
        public static void RegisterDependencies(IDependencyRegistration container)
        {
            // Transient registrations such as this view model are expected to give a new instance
            // on each resolution, while RegisterSingleton entries are expected to share one
            // instance.
            container.RegisterTransient<LoginViewModel>();
            // The same generic manager is registered once for each closed type argument; resolving
            // IApplicationPropertiesManager for any other type argument has no registration here.
            container.RegisterSingleton<IApplicationPropertiesManager<Shared.Mobile.Framework.Common.Models.DalsafenEnvironmentSettings>, ApplicationPropertiesManager<Shared.Mobile.Framework.Common.Models.DalsafenEnvironmentSettings>>();
            container.RegisterSingleton<IApplicationPropertiesManager<bool>, ApplicationPropertiesManager<bool>>();
            container.RegisterTransient<AppShellViewModel>();
            container.RegisterSingleton<WelcomeViewModel>();
            container.RegisterSingleton<EndSessionService>();
            container.RegisterSingleton<ICheckVersionService, CheckVersionService>();
            // A single shared IStateMachine means every component that resolves it drives the same
            // InTheFieldStateMachine instance.
            container.RegisterSingleton<IStateMachine, InTheFieldStateMachine>();
            container.RegisterSingleton<IShell, XamarinFormsShell>();
            // The three MQTT helpers are transient, so each consumer is given its own factory,
            // builder and credentials manager.
            container.RegisterTransient<IMqttClientFactory, MqttClientFactory>();
            container.RegisterTransient<IMqttMessageBuilder, MqttMessageBuilder>();
            container.RegisterTransient<IMqttCredentialsManager, MqttCredentialsManager>();

            // Log.Initialize receives three sink instances directly, in this order, rather than
            // resolving them from the container.
            Shared.Mobile.Framework.Services.Log.Initialize(new Shared.Mobile.Framework.Logging.OutputSink(),new Shared.Mobile.Framework.Logging.RaygunSink(), new Shared.Mobile.Framework.Logging.FileSink());
        }
    }
}
