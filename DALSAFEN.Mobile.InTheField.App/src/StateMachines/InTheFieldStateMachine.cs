/*
 * App state machine that adds version enforcement, a custom logout and a root menu. The app
 * version is checked when the active session changes, when network access changes to Internet, and
 * on a timer every VersionCheckInterval (two hours by default). A NotSupported result logs the
 * user out and moves to UpdateRequiredState on the main thread. A logout only proceeds if the
 * login service allows it; it then resets the app's login navigation and moves to mobile group
 * selection unless the current state is LoginState.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.App;
using DALSAFEN.Mobile.InTheField.App.States;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Common.Security;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.InTheField.App.StateMachines
{
    internal class InTheFieldStateMachine : BaseStateMachine
    {
        private readonly IAppVersionStatusService _appVersionStatusService;
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IPlatformServices _platformServices;
        private readonly ILoginService _loginService;
        private readonly System.Threading.Timer _repeatingVersionCheck;
        private TimeSpan _versionCheckInterval = TimeSpan.FromHours(2);
        internal TimeSpan VersionCheckInterval
        {
            get => _versionCheckInterval;
            set
            {
                _versionCheckInterval = value;
                // Change restarts both the due time and the period, so after setting 30 minutes
                // the next check runs 30 minutes from the set, not from the last tick.
                _repeatingVersionCheck.Change(value, value);
            }
        }

        /// <summary>
        /// Holds the previous access level so HandleConnectivityChanged reacts only to real
        /// changes.
        /// </summary>
        private NetworkAccess _lastKnownNetworkAccess;

        public InTheFieldStateMachine(
            IDependencyContainer dependencyContainer, 
            ISecurityContextAccessor securityContextAccessor,
            IPlatformServices platformServices,
            INetworkAccessAccessor networkAccess,
            ILoginService loginService,
            IViewModelFactory viewModelFactory,
            IViewFactory viewFactory)
            : base(dependencyContainer, viewModelFactory, viewFactory)

        {
            _appVersionStatusService = dependencyContainer.GetInstance<IAppVersionStatusService>();
            _securityContextAccessor = securityContextAccessor;
            _securityContextAccessor.ActiveSessionChanged += async (sender, e) => await CheckApplicationVersionAsync();
            _loginService = loginService;

            _platformServices = platformServices;

            _lastKnownNetworkAccess = networkAccess.NetworkAccess;
            networkAccess.ConnectivityChanged += HandleConnectivityChanged;

            // The callback is an async lambda on a thread-pool timer, so its exceptions are caught
            // and logged here rather than left unhandled. The first check runs one interval after
            // construction, not at once.
            _repeatingVersionCheck = new System.Threading.Timer(
                async state =>
                {
                    try
                    {
                        await CheckApplicationVersionAsync();
                    }
                    catch (Exception ex)
                    {
                        Log.Info($"Version check failed: {ex.Message}");
                    }
                },
                null,
                _versionCheckInterval,
                _versionCheckInterval);

        }

        public override async Task TransitionToLogout(object initalData = null, bool forceLogout = false)
        {
            Log.Info("User logging out...");
            // forceLogout is passed through. When the login service refuses, the navigation stays
            // as it is.
            var loggedOut = await _loginService.LogoutAsync(forceLogout);
            if (!loggedOut) {
                Log.Info("User was not allowed to logged out");
                return;
            }
            Log.Info("User logged out");

            // Login navigation is only reset when the running application is this app's App type.
            if (Application.Current is App app)
            {
                app.InitializeLoginNavigation();
            }

            // A null CurrentState also counts as "not LoginState" and leads to the transition.
            if (CurrentState?.GetType() != typeof(LoginState))
            {
                await TransitionToAsync<MobileGroupSelectionState>();
            }
        }
        private void HandleConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Repeated events with the same access level are ignored, and a check is started only
            // on a change to Internet, such as going from None to Internet.
            if (e.NetworkAccess != _lastKnownNetworkAccess)
            {
                _lastKnownNetworkAccess = e.NetworkAccess;

                if (e.NetworkAccess == NetworkAccess.Internet)
                {
                    // The check runs on the thread pool and is not awaited, so the connectivity
                    // event returns immediately.
                    Task.Run(() =>
                    {
                        return CheckApplicationVersionAsync();
                    });
                }
            }
        }

        private async Task CheckApplicationVersionAsync()
        {
            // The status is looked up under the "InTheField" app key.
            var versionStatus = await _appVersionStatusService.GetAppVersionStatusAsync("InTheField");

            if (versionStatus == AppVersionStatus.NotSupported)
            {
                // The check can run on a timer or thread-pool thread, so the transition is posted
                // to the main thread after the logout.
                _securityContextAccessor.Logout();
                _platformServices.BeginInvokeOnMainThread(async () => await TransitionToAsync<UpdateRequiredState>());
            }
        }
        public async override Task TransitionToRootMenuAsync()
        {
            // History is cleared before WelcomeState becomes the main state, so back navigation
            // cannot return to earlier states.
            ClearNavigationHistory();

            var state = this.GetStateInstance(typeof(WelcomeState));

            await this.SetMainState(state);
        }
    }
}
