/*
 * Asks the operator to re-enter a PIN and reports, as a task result, whether it belongs to the
 * user currently signed in. PinLogin checks the PIN against the security context's mobile group
 * and completes with true only on success. Going back completes with false.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class ValidateOperatorPinViewModel : BaseSecondaryLoginViewModel, IViewModelWithResult<bool>
    {
        #region Members

        /// <summary>
        /// The source is created once per instance. Because results are set with TrySetResult, only
        /// the first outcome is kept.
        /// </summary>
        private TaskCompletionSource<bool> _pinWasValidated;
        private readonly ILoginService _loginService;
        private readonly ISecurityContextAccessor _securityContextAccessor;

        #endregion

        #region Construction

        public ValidateOperatorPinViewModel(
            ILoginService loginService,
            ISecurityContextAccessor securityContextAccessor
            ) : base(securityContextAccessor)
        {
            _loginService = loginService;
            _securityContextAccessor = securityContextAccessor;
            _pinWasValidated = new TaskCompletionSource<bool>();
            PinLoginCommand = new LoggingCommand(PinLogin, "User tapped validate PIN", this);

            Title = Strings.ValidateOperatorPIN_Title;
            ButtonText = Strings.ValidateOperatorPIN_Login;
        }

        #endregion

        #region Commands

        private async void PinLogin()
        {
            LoginMessage = string.Empty;
            IsLoading = true;
            // An empty or whitespace PIN is rejected here without calling the login service.
            if (string.IsNullOrWhiteSpace(Pin))
            {
                LoginMessage = Strings.ValidateOperatorPIN_EnterPin;
                IsLoading = false;
                return;
            }

            var loginAttempt = await _loginService.ValidatePinLogin(_securityContextAccessor.MobileGroup.Id, Pin);

            // A valid PIN that belongs to a different user is treated the same as an invalid one.
            if (loginAttempt.IsLoginSuccessful && loginAttempt.User?.Id == _securityContextAccessor?.User?.Id)
            {
                Log.Info("User exited inspection mode with correct pin");
                // The page is popped before the result is set, so code awaiting GetResult resumes
                // after the page is gone.
                await Navigator.PopAsync(this);
                _pinWasValidated.TrySetResult(true);
            }
            else
            {
                LoginMessage = Strings.ValidateOperatorPIN_Message_InvalidPIN;
                Log.Info("User tried to exit inspection mode with incorrect pin");
            }
           
            // The PIN field is cleared after every attempt that reaches the service, whether it
            // succeeds or fails.
            Pin = string.Empty;
            IsLoading = false;
        }

        protected override void NavigateBack(object args)
        {
            _pinWasValidated.TrySetResult(false);
            Navigator.PopAsync(this);
        }

        /// <summary>
        /// Callers await this task to get true for a matching PIN or false when the page is backed
        /// out of.
        /// </summary>
        public Task<bool> GetResult => _pinWasValidated.Task;

        #endregion
    }
}
