/*
 * Swaps the logged-in driver with the co-driver, using the PIN entered on this screen. The PIN is
 * validated against the mobile group first. A failed check, or a PIN for anyone other than the
 * current co-driver, is rejected. An unauthorized result asks whether to end the other session.
 * Otherwise the current driver is logged out and the co-driver logged in with the same group, and
 * the original carrier is restored with the old driver as co-driver. The app then re-enters the
 * Hours of Service module. IsSwitchingDriverAndCoDriver is true only around the logout and login.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class SwitchToCoDriverLoginViewModel : BaseSecondaryLoginViewModel
    {
        private readonly ILoginService _loginService;
        private readonly IDriverContextService _driverContextService;
        private readonly IAppInfoService _appInfoService;
        private readonly IStateMachine _stateMachine;
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IPopUpService _popUpService;

        public SwitchToCoDriverLoginViewModel(
            ISecurityContextAccessor securityContextAccessor,
            ILoginService loginService,
            IAppInfoService appInfoService,
            IStateMachine stateMachine,
            IDriverContextService driverContextService,
            IPopUpService popUpService) : base(securityContextAccessor)
        {
            _loginService = loginService;
            _driverContextService = driverContextService;
            _appInfoService = appInfoService;
            _stateMachine = stateMachine;
            _securityContextAccessor = securityContextAccessor;
            PinLoginCommand = new LoggingCommand(PinLogin, "User tapped pin to switch with codriver", this);
            ButtonText = Strings.SecondaryLogin_SwitchCodriver;
            PlaceholderText = Strings.SecondaryLogin_EnterCodriverPinPlaceholder;
            _popUpService = popUpService;
        }

        private async void PinLogin()
        {
            LoginMessage = string.Empty;
            IsLoading = true;
            // The device id is fetched before the PIN check and is used only in the second login
            // request.
            var deviceId = await (await _appInfoService.GetInstallationInfo()).GetDeviceIdAsync();

            if (string.IsNullOrWhiteSpace(Pin))
            {
                LoginMessage = Strings.SecondaryLogin_EnterPin;
                IsLoading = false;
                return;
            }

            // Read before logout so both can be reapplied once the co-driver is logged in.
            var originalDriver = _driverContextService.CurrentDriver;
            var originalMotorCarrier = _driverContextService.CurrentMotorCarrier;

            var loginResult = await _loginService.ValidatePinLogin(MobileGroup.Id, Pin);

            // Only an outright failure stops here; an unauthorized result goes on to the identity
            // check and the end-session prompt.
            if (!loginResult.IsLoginSuccessful && !loginResult.IsUnauthorized)
            {
                LoginMessage = Strings.SecondaryLogin_Error_CouldNotFindOperator;
                Log.Info("User tried to switch to codriver with incorrect pin");
                _driverContextService.IsSwitchingDriverAndCoDriver = false;
                Pin = string.Empty;
                IsLoading = false;
                return;
            }

            // Compares user Ids; a null User skips the check. Example: co-driver Id 7 and a PIN
            // for Id 9 gives an error naming the co-driver.
            if (_driverContextService.CurrentCoDriver?.Id != loginResult.User?.Id && loginResult.User != null)
            {
                LoginMessage = string.Format(Strings.SecondaryLogin_Error_EnterCoDriverPin, _driverContextService.CurrentCoDriver?.Name);
                Log.Info("Operator tried to switch to a driver that was not the codriver");
                _driverContextService.IsSwitchingDriverAndCoDriver = false;
                Pin = string.Empty;
                IsLoading = false;
                return;
            }

            if (loginResult.IsUnauthorized)
            {
                // Declining keeps the entered PIN, unlike the other rejections, which clear it.
                if (!await _popUpService.DisplayAlert(
                    Strings.SecondaryLogin_AlreadyLoggedIn,
                    Strings.SecondaryLogin_AlreadyLoggedIn_EndSessionPrompt,
                    Strings.OK,
                    Strings.Cancel))
                {
                    Log.Info("User declined to end existing session of codriver");
                    LoginMessage = Strings.SecondaryLogin_AlreadyLoggedIn;
                    IsLoading = false;

                    return;
                }
            }

            _driverContextService.IsSwitchingDriverAndCoDriver = true;

            // The logout checks run; they let a driver/co-driver swap through.
            if (await _loginService.LogoutAsync())   // logout the previous driver
            {
                // The mobile group is put back after logout, so the co-driver logs in under the
                // same group; the original carrier once the co-driver is the driver, so that the
                // sign-in it records is the new driver's.
                _securityContextAccessor.MobileGroup = MobileGroup;

                // MobileGroupId falls back to 0 when no mobile group is set.
                var loginRequest = new LoginRequest
                {
                    DeviceId = deviceId,
                    MobileGroupId = MobileGroup?.Id ?? 0,
                    OperatorPIN = Pin,
                    ShouldEndCurrentSession = true
                };

                // ShouldEndCurrentSession is set, matching the end-session prompt accepted above.
                var loginResult2 = await _loginService.TryLoginAsync(loginRequest);

                if (loginResult2.IsLoginSuccessful)
                {
                    // The carrier is restored before the old driver becomes co-driver, and both
                    // happen before any navigation.
                    await _driverContextService.SetCurrentMotorCarrierAsync(originalMotorCarrier);

                    await _driverContextService.SetCurrentCoDriverAsync(originalDriver, false);  //set the original driver as the codriver

                    Log.Info($"Operator switched seats with codriver {loginResult2.User?.Name} ({loginResult2.User?.Id})");

                    // Going to the root menu and then to the module re-enters Hours of Service
                    // under the new driver.
                    await _stateMachine.TransitionToRootMenuAsync();
                    await _stateMachine.TransitionToModuleAsync<HoursOfServiceModule>();
                }
                else
                {
                    Log.Warning("Unable to log CoDriver in when tring to switch to codriver");
                    LoginMessage = Strings.SwitchToCoDriverLogin_LoginError;
                }

            }
            else
            {
                Log.Warning("Unable to log current user out when tring to switch to codriver");
                LoginMessage = Strings.SwitchToCoDriverLogin_Error;
            }


            // Reached after a successful swap or a failed logout or login, so the flag, the PIN
            // and the loading state are always reset on these paths.
            _driverContextService.IsSwitchingDriverAndCoDriver = false;
            Pin = string.Empty;
            IsLoading = false;
        }

        /// <summary>
        /// Request sent to TryLoginAsync, carrying the device id, mobile group id, PIN and
        /// end-session flag.
        /// </summary>
        private class LoginRequest : DALSAFEN.Shared.Mobile.Framework.Common.Models.ILoginServiceRequest
        {
            public string DeviceId { get; set; }
            public int MobileGroupId { get; set; }
            public string OperatorPIN { get; set; }
            public bool ShouldEndCurrentSession { get; set; }
        }
    }
}
