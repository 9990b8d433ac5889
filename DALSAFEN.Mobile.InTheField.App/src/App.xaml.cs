/*
 * Sets up the application and steers it through its lifecycle. The constructor builds a dependency
 * container or reuses the static one, resolves the state machine, environment manager, security
 * accessor and orientation manager from it, and gives the state machine a navigator over a blank
 * navigation page for the login flow. InitializeModuleNavigation later hands the state machine a
 * shell navigator, then goes either to the root menu or to logout, depending on whether any module
 * is authorized. OnStart, OnSleep and OnResume dereference the background holder, so
 * SetBackgroundHolder must run before them; each switches the holder and the environment manager's
 * foreground flag together. RefreshOrientation applies the orientation effect of the given page,
 * the first popup, or the current page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using DALSAFEN.Mobile.InTheField.App.StateMachines;
using DALSAFEN.Mobile.InTheField.App.States;
using DALSAFEN.Mobile.InTheField.Business;
using DALSAFEN.Mobile.InTheField.Common;
using DALSAFEN.Mobile.Modules.HoursOfService.Business;
using DALSAFEN.Mobile.Modules.HoursOfService.App;
using DALSAFEN.Mobile.Modules.HoursOfService.BLE;
using DALSAFEN.Mobile.InTheField.Data.Api;
using DALSAFEN.Mobile.InTheField.Data.Sqlite;
using DALSAFEN.Mobile.Modules.Inspect.App;
using DALSAFEN.Mobile.Modules.Inspect.Business;
using DALSAFEN.Mobile.Modules.Inspect.Common;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Data.Api;
using DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite;
using DALSAFEN.Mobile.Modules.Locate.App;
using DALSAFEN.Mobile.Modules.Locate.Business;
using DALSAFEN.Mobile.Modules.Locate.Data.Api;
using DALSAFEN.Mobile.Modules.Locate.Data.Sqlite;
using DALSAFEN.Mobile.Modules.Safety.App;
using DALSAFEN.Mobile.Modules.Safety.Business;
using DALSAFEN.Mobile.Modules.Safety.Data.Api;
using DALSAFEN.Mobile.Modules.Safety.Data.AppProperties;
using DALSAFEN.Mobile.InTheField.App.ViewModels;
using DALSAFEN.Shared.Mobile.Framework;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Background;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using Xamarin.Essentials;
using Xamarin.Forms;
using Raygun4Xamarin.Forms;
using DALSAFEN.Mobile.InTheField.Common.Services;
using DALSAFEN.Shared.XamarinForms.Effects;
using DALSAFEN.Shared.XamarinForms.Interfaces;
using Device = Xamarin.Forms.Device;
using Log = DALSAFEN.Shared.Mobile.Framework.Services.Log;

namespace DALSAFEN.Mobile.InTheField.App
{
    public partial class App : Application
    {
        /// <summary>
        /// Drives navigation between application states; its navigator is replaced when the app
        /// moves between the login page and the module shell.
        /// </summary>
        private readonly IStateMachine _internalStateMachine;
        /// <summary>
        /// Static, so a second App built in the same process finds it non-null and reuses the
        /// existing container instead of creating one.
        /// </summary>
        private static IDependencyContainer _container;
        private readonly IScreenOrientationManager _screenOrientationManager;
        private IDalsafenEnvironmentManager _dalsafenEnvironmentManager;
        private IBackgroundServiceHolder _backgroundHolder;
        private ISecurityContextAccessor _securityContextAccessor;
        private AppShell _shell;
        private NavigationPage _navigationPage;

        public const string ApplicationName = "InTheField";

        public IDependencyContainer Container => _container;

        public App()
        {
            InitializeComponent();

            var packageDependencies = new List<IRegisterDependencies>
            {
                new DALSAFEN.Shared.Mobile.Framework.PackageDependencies(),
                new PackageDependencies(),
                new DALSAFEN.Mobile.InTheField.Business.PackageDependencies(),
                new DALSAFEN.Mobile.InTheField.Common.PackageDependencies(),
                new DALSAFEN.Mobile.InTheField.Data.Api.PackageDependencies(),
                new DALSAFEN.Mobile.InTheField.Data.Sqlite.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.Inspect.App.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.Inspect.Business.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.Inspect.Common.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.Inspect.Data.Api.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.Inspect.Data.Sqlite.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.Locate.App.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.Locate.Business.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.Locate.Data.Api.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.Safety.App.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.HoursOfService.App.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.HoursOfService.BLE.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.HoursOfService.Business.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.HoursOfService.Data.Api.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.HoursOfService.Data.Sqlite.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.Safety.Business.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.Safety.Data.Api.PackageDependencies(),
                new DALSAFEN.Mobile.Modules.Safety.Data.AppProperties.PackageDependencies()
            };
          
            // Both defaults are assigned before anything is resolved from the container in this
            // constructor.
            DalsafenEnvironmentManager.DefaultEnvironment = DalsafenEnvironment.Development;
            Log.DefaultLogLevel = LogEventLevel.Information;

            // A non-null container means an App was already built in this process; in that case
            // SkipNextHosLogout is called and every registration is reused.
            if (_container == null)
            {
                _container = new DependencyContainer();
            }
            else
            {
                Modules.HoursOfService.App.HoursOfServiceModule.SkipNextHosLogout();
            }
            
            // Resolved on each construction from the container, whether it is new or shared, so
            // these fields always point at the container's instances.
            _internalStateMachine = _container.GetInstance<IStateMachine>();
            _dalsafenEnvironmentManager = _container.GetInstance<IDalsafenEnvironmentManager>();
            _securityContextAccessor = _container.GetInstance<ISecurityContextAccessor>();
            _screenOrientationManager = _container.GetInstance<IScreenOrientationManager>();

            // LogStartupInfo is async void, so the constructor does not wait for it and its lines
            // can appear in the log after the ones below.
            LogStartupInfo();

            Log.Info("DataUsageService tracking is disabled in this build - Endpoint data usage will not be recorded");
            // Data usage history is purged on every construction, including when the container is
            // reused.
            _container.GetInstance<IDataUsageService>().PurgeAllHistory();
            
            // Logs the type name of the event arguments, not of the page that appeared.
            PageAppearing += (sender, e) => { Log.Verbose($"App.PageAppearing {e.GetType().Name}"); };

            InitializeLoginNavigation();
        }

        /// <summary>
        /// Acts only when nothing is stored under the environment manager's settings key: it keeps
        /// the current environment, switches to apiInstance, and starts a save it does not await.
        /// </summary>
        private void SetDefaultEnvironmentInstance(int apiInstance)
        {
            if (_container.GetInstance<IApplicationPropertiesManager<DalsafenEnvironmentSettings>>()
                .Load("DALSAFEN.Shared.Mobile.Framework.Common.Services.DalsafenEnvironmentManager") == null)
            {
                _dalsafenEnvironmentManager.ChangeDalsafenEnvironment(_dalsafenEnvironmentManager.CurrentEnvironment, apiInstance);
                _dalsafenEnvironmentManager.SaveAsync();
            }
        }

        /// <summary>
        /// The navigation page is created once and reused on later calls; the navigator is set
        /// again each time because InitializeModuleNavigation replaces it with the shell navigator.
        /// </summary>
        public void InitializeLoginNavigation()
        {
            if (_navigationPage == null)
            {
                _navigationPage = new NavigationPage(new ContentPage());
            }

            _internalStateMachine.SetNavigator(new NavigationPageNavigator(_navigationPage));
            MainPage = _navigationPage;
        }

        /// <summary>
        /// async void, so callers cannot await it and an exception after the first await is not
        /// returned to them.
        /// </summary>
        public async void InitializeModuleNavigation()
        {
            var viewFactory = _container.GetInstance<IViewFactory>();
            var modules = _container.GetInstance<IEnumerable<IModule>>();
            var vm = _container.GetInstance<AppShellViewModel>();
            _shell = viewFactory.GetViewForViewModel<AppShell>(vm);

            _internalStateMachine.SetNavigator(new InTheFieldShellNavigator(_shell, _internalStateMachine));

            // Keeps modules whose ScopeName matches a ScopeName among the authorized modules and
            // takes the lowest Sequence; with A (Sequence 2) and B (Sequence 1) both authorized, B
            // is chosen. A null accessor or a null authorized list makes the filter false, so no
            // module passes.
            var firstModule = modules?.Where(m => _securityContextAccessor?.GetAuthorizedModules()?.Any(a => a.ScopeName == m.ScopeName) ?? false)
                .OrderBy(x => x.Sequence).FirstOrDefault();

            // A null firstModule yields a null GetType(), so this branch covers an empty or null
            // module list as well as the case where nothing is authorized.
            if (firstModule?.GetType() == null)
            {
                await _container.GetInstance<IPopUpService>().DisplayAlert("Unauthorized",
                    "You have not been granted access to this application", "OK");
                await _internalStateMachine.TransitionToLogout();
            }
            else
            {
                await _internalStateMachine.TransitionToRootMenuAsync();
                // The shell becomes MainPage only after the transition to the root menu completes,
                // and the assignment runs on the UI thread.
                await Device.InvokeOnMainThreadAsync(() => { Current.MainPage = _shell; });
            }
        }

        /// <summary>
        /// Keeps the holder and passes each of the seven services to Init in turn.
        /// </summary>
        public void SetBackgroundHolder(IBackgroundServiceHolder holder)
        {
            _backgroundHolder = holder;
            _backgroundHolder.Init(_container.GetInstance<IDataSyncService<IInspection>>());
            _backgroundHolder.Init(_container.GetInstance<IInspectContextAccessor>());
            _backgroundHolder.Init(_container.GetInstance<IDataSyncCoordinator>());
            _backgroundHolder.Init(_container.GetInstance<ILocationSourceService>());
            _backgroundHolder.Init(_container.GetInstance<ISecurityContextAccessor>());
            _backgroundHolder.Init(_container.GetInstance<IMessageDispatcher>());
            _backgroundHolder.Init(_container.GetInstance<ILocationTrackingManagerService>());
        }

        public IApplicationState CurrentState => _internalStateMachine.CurrentState;

        /// <summary>
        /// The crash reporting setup sits inside try, so a failure there is only logged at debug
        /// level and startup goes on to the lines after the catch.
        /// </summary>
        protected override async void OnStart()
        {
            try
            {
                var appInfoService = _container.GetInstance<IAppInfoService>();
                var installInfo = await appInfoService.GetInstallationInfo();
                Raygun4Xamarin.Forms.RaygunClient.Init(new RaygunSettings("YOUR_RAYGUN_API_KEY")
                {
                    ApplicationVersion = appInfoService.FriendlyVersionString 
                });

                Raygun4Xamarin.Forms.RaygunClient.Current.EnableCrashReporting();
                // Only reports with Details and with no tags, or an empty tag list, get a single
                // Fatal tag; tagged reports pass through unchanged.
                Raygun4Xamarin.Forms.RaygunClient.Current.BeforeSendingCrashReportEvent += (sender, e) =>
                {
                    if (e.Report?.Details != null)
                    {
                        if (e.Report.Details.Tags == null || !e.Report.Details.Tags.Any())
                        {
                            e.Report.Details.Tags = new List<string>() { LogEventLevel.Fatal.ToString() };
                        }
                    }
                };

                // A null installInfo throws here and lands in the catch below; an empty AnalyticId
                // leaves the user identifier unset.
                if (!String.IsNullOrEmpty(installInfo.AnalyticId))
                {
                    RaygunClient.Current.User.Identifier = installInfo.AnalyticId;
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex.ToString());
            }

            // Foreground mode and the foreground flag are set before the transition to
            // ApplicationLoadingState starts.
            _backgroundHolder.EnterForegroundMode();

            _dalsafenEnvironmentManager.AppIsInForeground = true;

            // The null-conditional skips Init if resolution returns null.
            Container.GetInstance<ITokenAccessor>()?.Init();
            
            Log.Debug("App.OnStart()");

            await _internalStateMachine.TransitionToAsync<ApplicationLoadingState>();
        }

        protected override void OnSleep()
        {
            // Mirrors OnResume: background mode starts first, and the foreground flag is cleared
            // last.
            _backgroundHolder.EnterBackgroundMode();
            Log.Debug("App.OnSleep()");

            _dalsafenEnvironmentManager.AppIsInForeground = false;
        }

        protected override void OnResume()
        {
            _backgroundHolder.EnterForegroundMode();
            Log.Debug("App.OnResume()");
            // Lets the active state react to the resume; the null-conditionals skip it when there
            // is no state machine or current state.
            _internalStateMachine?.CurrentState?.OnAppResumed();

            _dalsafenEnvironmentManager.AppIsInForeground = true;
        }

        /// <summary>
        /// Picks the page in this order: the current argument, the first page in the popup stack,
        /// the shell's CurrentPage when MainPage is an AppShell, and otherwise MainPage itself.
        /// </summary>
        public void RefreshOrientation(Page current = null)
        {
            try
            {
                Log.Verbose($"RefreshOrientation({current?.GetType().FullName})");

                if (current == null)
                {
                    current = PopupNavigation.Instance.PopupStack.FirstOrDefault();
                    if (current == null)
                    {
                        current = (MainPage as AppShell)?.CurrentPage ?? MainPage;
                    }

                    Log.Verbose($"RefreshOrientation - current page is {current?.GetType().FullName}");
                }

                // The first PageOrientationEffect on the page is used; if the page has none, or
                // there is no page, pageOrientation is null and SetOrientation receives null.
                var pageOrientation = (PageOrientationEffect) current?.Effects
                    .FirstOrDefault(e => e is PageOrientationEffect);

                Log.Verbose($"RefreshOrientation - desired orientation is {pageOrientation?.DesiredOrientation?.ToString() ?? "not set"}");
                _screenOrientationManager.SetOrientation(pageOrientation?.DesiredOrientation);
            }
            catch (Exception e)
            {
                // Exceptions are logged together with the page type and not rethrown, so a failed
                // orientation change never reaches the caller.
                Log.Error(e, $"While rotation changing for page {current?.GetType().FullName}");
            }
        }

        /// <summary>
        /// Every value is read through a null-conditional, so a missing service or field writes an
        /// empty value instead of failing; the awaited installation info is logged only after it
        /// arrives.
        /// </summary>
        private async void LogStartupInfo()
        {
            var appInfoService = _container.GetInstance<IAppInfoService>();
            var installInfo = await appInfoService.GetInstallationInfo();
            var deviceInfo = _container.GetInstance<IDeviceInfoAccessor>();

            Log.Info($"Starting ITF v{appInfoService?.FriendlyVersionString}");
            Log.Info($"Installation Date: {installInfo?.InstallationDate}");
            Log.Info($"Device Manufacturer: {deviceInfo?.Manufacturer}");
            Log.Info($"Platform: {deviceInfo?.Platform}");
            Log.Info($"OS Version: {deviceInfo?.OsVersion}");
            Log.Info($"Device Model: {deviceInfo?.Model}");
            Log.Info($"Device Name: {deviceInfo?.Name}");
            Log.Info($"Energy Saver On: {deviceInfo?.IsEnergySaverOn}");
        }
    }
}
