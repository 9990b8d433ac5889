/*
 * Runs a PIN login screen and exposes it to the view as bindable properties and commands. DoLogin
 * checks the PIN, reads a device id from the installation info and calls the login service. An
 * unauthorized result offers to end the existing session and try again. In production, a
 * successful login by a listed user in one mobile group is offered a switch to QA and a second
 * login there. After a successful login it records a Raygun breadcrumb and user, raises
 * OnLoginSuccessful, and then opens the privacy policy, starts module navigation or shows a
 * message.
 */
using Plugin.Media.Abstractions;
using Raygun4Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Shared.Mobile.Framework.Common;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;

namespace DALSAFEN.Mobile.InTheField.App.ViewModels
{
    internal class LoginViewModel : UnauthorizedViewModel, IViewModelFor<Views.LoginView>
    {
        /// <summary>
        /// Raised after a successful login, before the privacy policy check, with the logged-in
        /// user in the event args; DoLogin awaits the handlers.
        /// </summary>
        public AsyncEvent<ViewModelEventArgs> OnLoginSuccessful;
        /// <summary>
        /// Raised by ChangeMobileGroupCommand with the command parameter wrapped in the event args.
        /// </summary>
        public AsyncEvent<ViewModelEventArgs> OnMobileGroupChangeRequested;

        private readonly ILoginService _loginService;
        private readonly IAppInfoService _appInfoService;
        private readonly IPrivacyPolicyService _privacyPolicyService;
        private readonly IDalsafenEnvironmentManager _dalsafenEnvironmentManager;
        private readonly IPopUpService _popUpService;
        private readonly INetworkAccessAccessor _networkAccessAccessor;

        /// <summary>
        /// Bound to the PIN entry and cleared after a failed login so the user has to type it
        /// again.
        /// </summary>
        public string Pin
        {
            get { return _pin; }
            set { SetValue(ref _pin, value, nameof(Pin)); }
        }

        private string _pin;
        private string _applicationName;

        private string _loginMessage;

        public string ApplicationName
        {
            get { return _applicationName; }
            internal set { SetValue(ref _applicationName, value, nameof(ApplicationName)); }
        }

        /// <summary>
        /// DoLogin clears this at the start of each attempt and sets it for an empty PIN, a failed
        /// login or a privacy policy check it could not finish.
        /// </summary>
        public string LoginMessage
        {
            get { return _loginMessage; }
            internal set { SetValue(ref _loginMessage, value, nameof(LoginMessage)); }
        }

        private ICommand _loginCommand;
        private ICommand _changeMobileGroupCommand;

        /// <summary>
        /// Every login request reads this group's Id, so it must be set before LoginCommand runs.
        /// </summary>
        private IMobileGroup _mobileGroup;
        public IMobileGroup MobileGroup
        {
            get { return _mobileGroup; }
            internal set { SetValue(ref _mobileGroup, value, nameof(MobileGroup)); }
        }

        /// <summary>
        /// Set true only once the PIN passes the blank check, and set back to false at the end of
        /// both the success and failure branches.
        /// </summary>
        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            internal set { SetValue(ref _isBusy, value, nameof(IsBusy)); }
        }

        /// <summary>
        /// Gets and sets the EnvironmentDisplay property.  Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string EnvironmentDisplay
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public ICommand LoginCommand
        {
            get
            {
                // Created on first access and cached, so the view always binds to the same
                // instance; Command takes an Action, so the async lambda runs as async void and
                // Execute returns before DoLogin finishes.
                return _loginCommand ?? (_loginCommand = new Xamarin.Forms.Command(async (arg) => await DoLogin(arg)));
            }
        }

        public ICommand ChangeMobileGroupCommand
        {
            get
            {
                return _changeMobileGroupCommand ?? (_changeMobileGroupCommand = new Xamarin.Forms.Command(async (arg) => await ChangeMobileGroupAsync(arg)));
            }
        }

        /// <summary>
        /// Paired with the user ids below to pick the logins offered a switch from production to
        /// QA; all four conditions in DoLogin must hold.
        /// </summary>
        readonly int _QA_TEST_MOBILE_GROUP_ID = 5407;
        readonly int[] _QA_TEST_USER_IDS = { 132181, 132184, 132186, 132199, 132218, 132378, 132182, 132185, 132187, 132200, 132219, 132376 };

        public LoginViewModel(ILoginService loginService,
                              IPrivacyPolicyService privacyPolicyService,
                              IAppInfoService appInfoService,
                              IDalsafenEnvironmentManager dalsafenEnvironmentManager,
                              IPopUpService popUpService,
                              INetworkAccessAccessor networkAccessAccessor)
            : base(appInfoService)
        {
            _loginService = loginService;
            _appInfoService = appInfoService;
            _privacyPolicyService = privacyPolicyService;
            _dalsafenEnvironmentManager = dalsafenEnvironmentManager;
            _popUpService = popUpService;
            _networkAccessAccessor = networkAccessAccessor;

            // The name is fixed here and never changed by the shown code.
            ApplicationName = "Lorritro In The Field";
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // For example, QA with ApiInstance 2 shows "QA 2", Development shows "DEV 2", and any
            // other environment hides the label with null.
            var apiInstance = _dalsafenEnvironmentManager.ApiInstance;
            if (_dalsafenEnvironmentManager.CurrentEnvironment == DalsafenEnvironment.QA)
            {
                EnvironmentDisplay = $"QA {apiInstance}";
            }
            else if (_dalsafenEnvironmentManager.CurrentEnvironment == DalsafenEnvironment.Development)
            {
                EnvironmentDisplay = $"DEV {apiInstance}";
            }
            else
            {
                EnvironmentDisplay = null;
            }
        }

        private async Task DoLogin(object arg)
        {
            LoginMessage = string.Empty;

            // A blank or whitespace-only PIN stops here without setting IsBusy or calling the
            // service.
            if (string.IsNullOrWhiteSpace(Pin))
            {
                LoginMessage = "Please enter your PIN.";
                return;
            }

            IsBusy = true;

            Log.Debug("LoginViewModel | User attempting login...");

            var installationInfo = await _appInfoService.GetInstallationInfo();
            // If the installation info is null, the device id is left null.
            var deviceId = installationInfo is null ? null : await installationInfo.GetDeviceIdAsync();

            // The first attempt never ends a session that is already active.
            var loginAttempt = await _loginService.TryLoginAsync(new LoginRequest() { MobileGroupId = MobileGroup.Id, OperatorPIN = Pin, DeviceId = deviceId, ShouldEndCurrentSession = false });

            // An unauthorized result is taken to mean another session is active; on OK the same
            // request is sent again with ShouldEndCurrentSession true, while Cancel keeps the
            // unauthorized result and leads to the failure branch.
            if (loginAttempt.IsUnauthorized)
            {
                if (await _popUpService.DisplayAlert(Strings.Login_AlreadyLoggedIn, Strings.Login_AlreadyLoggedIn_EndSessionPrompt, Strings.Button_OK, Strings.Button_Cancel))
                {
                    loginAttempt = await _loginService.TryLoginAsync(new LoginRequest() { MobileGroupId = MobileGroup.Id, OperatorPIN = Pin, DeviceId = deviceId, ShouldEndCurrentSession = true });
                }
            }

            // Uses the result of whichever attempt ran last, so a login that succeeded only after
            // ending a session also qualifies.
            if (MobileGroup?.Id == _QA_TEST_MOBILE_GROUP_ID && loginAttempt.IsLoginSuccessful
                && _QA_TEST_USER_IDS.Contains(loginAttempt.User.Id) && _dalsafenEnvironmentManager.CurrentEnvironment == DalsafenEnvironment.Production)
            {
                // Ask the user whether to switch to QA
                Log.Verbose("LoginViewModel | Displaying option to switch to QA");
                if (await _popUpService.DisplayAlert("Switch Environments", "You are currently pointed to production. Do you want switch to QA?",
                    "QA", "Production"))
                {
                    Log.Verbose("LoginViewModel | Attempting to switch to QA environment");
                    // Switches to QA with instance 2, raises logging to Verbose and logs in again
                    // there, ending any current session; this result replaces the production one,
                    // so if the QA login fails the screen shows a failure even though production
                    // accepted the PIN.
                    _dalsafenEnvironmentManager.ChangeDalsafenEnvironment(DalsafenEnvironment.QA, 2);
                    Log.LogLevel = Shared.Mobile.Framework.Common.Models.LogEventLevel.Verbose;
                    loginAttempt = await _loginService.TryLoginAsync(new LoginRequest() { MobileGroupId = MobileGroup.Id, OperatorPIN = Pin, DeviceId = deviceId, ShouldEndCurrentSession = true });
                    Log.Verbose($"LoginViewModel | Attempt to switch to QA environment was successful: {loginAttempt.IsLoginSuccessful}");
                }
                else
                {
                    Log.Verbose("LoginViewModel | User declined to auto switch to QA");
                }
            }
            else
            {
                Log.Verbose("LoginViewModel | Not displaying option to switch to QA");
            }

            if (loginAttempt.IsLoginSuccessful)
            {
                Log.Debug("LoginViewModel | Login sucessful");
                RaygunBreadcrumb raygunBreadcrumb = new RaygunBreadcrumb()
                {
                    Message = "OnLoginSuccessful",
                    Level = RaygunBreadcrumbLevel.Info,
                    Category = "LoginViewModel",
                    CustomData = new Dictionary<string, object>() { { "MobileGroup:", MobileGroup?.Id }, { "User.Id:", loginAttempt?.User?.Id } }
                };
                // The breadcrumb and user are recorded only when a Raygun client exists; the user
                // identifier becomes an empty string when there is no user.
                if (RaygunClient.Current != null)
                {
                    RaygunClient.Current?.RecordBreadcrumb(raygunBreadcrumb);
                    RaygunClient.Current.User = new RaygunUserInfo(loginAttempt.User?.Id.ToString() ?? string.Empty);
                }

                // With no handlers attached, the null-conditional yields null and
                // Task.CompletedTask is awaited instead.
                await (OnLoginSuccessful?.InvokeAsync(this, new ViewModelEventArgs(loginAttempt.User)) ?? Task.CompletedTask);

                // Shows the Privacy Policy if it has not been accepted yet and its Url is known; otherwise starts module navigation once accepted
                bool hasAcceptedPrivacyPolicy = await _privacyPolicyService.HasAcceptedPrivacyPolicy();
                var url = await _privacyPolicyService.GetPrivacyPolicyUrl();
                // If the policy is not accepted and its URL is known, the policy page opens; if it
                // is accepted, module navigation starts when the current Application is App; if it
                // is not accepted and there is no URL, a message is shown; accepted with another
                // Application type does nothing.
                if (!hasAcceptedPrivacyPolicy && !String.IsNullOrEmpty(url))
                {
                    await Navigator.PushAsync<PrivacyPolicyViewModel>();
                }
                else if (hasAcceptedPrivacyPolicy && Xamarin.Forms.Application.Current is App app)
                {
                    app.InitializeModuleNavigation();
                }
                else if (!hasAcceptedPrivacyPolicy)
                {
                    // No internet access is given as the reason the policy could not be checked;
                    // otherwise a general validation message is shown.
                    if (_networkAccessAccessor.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                    {
                        LoginMessage = Strings.Msg_NoInternet_PrivacyPolicy;
                    }
                    else
                    {
                        LoginMessage = Strings.Msg_UnableToValidate_PrivacyPolicy;
                    }

                }

                IsBusy = false;
            }
            else
            {
                Log.Debug("LoginViewModel | Login was unsucessful");
                // Any failed result ends here, including a declined session prompt and a failed QA
                // retry.
                Pin = string.Empty;
                LoginMessage = "Unable to log in.";
                IsBusy = false;
            }
        }

        private async Task ChangeMobileGroupAsync(object arg)
        {
            // The command parameter reaches the handlers unchanged.
            await OnMobileGroupChangeRequested?.InvokeAsync(this, new ViewModelEventArgs(arg));
        }

        /// <summary>
        /// Built anew for each attempt with the same group, PIN and device id, so the attempts
        /// differ only in ShouldEndCurrentSession.
        /// </summary>
        private class LoginRequest : ILoginServiceRequest
        {
            public int MobileGroupId { get; internal set; }
            public string OperatorPIN { get; internal set; }
            public string DeviceId { get; internal set; }
            public bool ShouldEndCurrentSession { get; internal set; }
        }
    }
}
