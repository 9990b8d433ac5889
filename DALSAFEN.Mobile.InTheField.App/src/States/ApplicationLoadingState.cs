/*
 * Runs the app start-up sequence. It starts the installation-info listeners, queues the current
 * installation info, and asks for the "InTheField" version status. A NotSupported or OutOfDate
 * status sends the app to an update state and stops here. Otherwise the login type decides the
 * route. Email login with a persisted refresh token tries a silent login, then shows the privacy
 * policy or starts module navigation. A non-email login with a stored mobile group goes to
 * LoginState. All remaining cases end in MobileGroupSelectionState.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.App.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.Common.Security;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.InTheField.App.States
{
    internal class ApplicationLoadingState 
        : BaseApplicationState, IStateViewModel<ApplicationLoadingViewModel>
    {
        private readonly IAppVersionStatusService _appVersionStatusService;
        private readonly IInstallationInfoService _installationInfoService;
        private readonly IAppInfoService _appInfoService;
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IEmailLoginService _emailLoginService;
        private readonly ILoginService _loginService;
        private readonly IPrivacyPolicyService _privacyPolicyService;

        public ApplicationLoadingState(
            IAppVersionStatusService appVersionStatusService,
            IInstallationInfoService installationInfoService,
            ISecurityContextAccessor securityContextAccessor,
            IEmailLoginService emailLoginService,
            ILoginService loginService,
            IAppInfoService appInfoService,
            IPrivacyPolicyService privacyPolicyService)
        {
            _appVersionStatusService = appVersionStatusService;
            _installationInfoService = installationInfoService;
            _appInfoService = appInfoService;
            _securityContextAccessor = securityContextAccessor;
            _emailLoginService = emailLoginService;
            _loginService = loginService;
            _privacyPolicyService = privacyPolicyService;
        }

        public override async Task StateEnteredAsync()
        {
            await base.StateEnteredAsync();

            // Both listeners start before the version check, so they are active whichever route
            // start-up then takes.
            _installationInfoService.ListenForPushTokenChanges();
            _installationInfoService.ListenForEnvironmentChanges();

            // Installation info is queued on every start, including starts that end on an update
            // screen.
            var installationInfo = await _appInfoService.GetInstallationInfo();
            await _installationInfoService.QueueInstallationInfo(installationInfo);

            var versionStatus = await _appVersionStatusService.GetAppVersionStatusAsync("InTheField");

            // NotSupported and OutOfDate each end start-up here; the warning path resumes from
            // UpdateRecommendedState's continue handler.
            if (versionStatus == AppVersionStatus.NotSupported)
            {
                await StateContext.TransitionToAsync<UpdateRequiredState>();
                return;
            }
            if (versionStatus == AppVersionStatus.OutOfDate)
            {
                await StateContext.TransitionToAsync<UpdateRecommendedState>();
                return;
            }

            var loginType = _loginService.GetLoginType();

            // Only the email path looks at the persisted token. A failed or absent token falls
            // through to mobile group selection at the end, not to LoginState.
            if (loginType is LoginType.Email)
            {

                var hasToken = await _emailLoginService.HasPersistedRefreshToken();

                if (hasToken)
                {
                    Log.Verbose("ApplicationLoadingState.StateEnteredAsync() - Has persisted token, attempting login");
                    var loginResponse = await _emailLoginService.LoginAsync();

                    if (loginResponse == EmailLoginResponse.Success)
                    {
                        // As after a PIN login, the privacy policy comes first while it is not accepted.
                        if (!await _privacyPolicyService.HasAcceptedPrivacyPolicy() && !string.IsNullOrEmpty(await _privacyPolicyService.GetPrivacyPolicyUrl()))
                        {
                            // Pushes a page on the navigator instead of changing state, and
                            // returns so module navigation is not started yet.
                            await CurrentViewModel.Navigator.PushAsync<PrivacyPolicyViewModel>();
                            return;
                        }
                        // If the running application is not an App, no module navigation starts.
                        // Control falls through to the failure log and then to group selection.
                        if (Xamarin.Forms.Application.Current is App app)
                        {
                            Log.Verbose("ApplicationLoadingState.StateEnteredAsync() - Has persisted token, login successful");
                            app.InitializeModuleNavigation();
                            return;
                        }
                    }
                    Log.Verbose("ApplicationLoadingState.StateEnteredAsync() - Has persisted token, auto login failed");
                }
                else
                {
                    Log.Verbose("ApplicationLoadingState.StateEnteredAsync() - Does not have persisted token");
                }
            }
            else if (_securityContextAccessor.MobileGroup != null)
            {
                await StateContext.TransitionToAsync<LoginState>();
                return;
            }

            // Reached when email login has no token, when silent login fails, or when a non-email
            // login has no stored mobile group.
            await StateContext.TransitionToAsync<MobileGroupSelectionState>();
        }
    }
}
