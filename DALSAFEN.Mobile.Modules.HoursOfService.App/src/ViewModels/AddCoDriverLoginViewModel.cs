/*
 * Adds a co-driver by PIN on the secondary login page. The PIN is validated against the current
 * mobile group. Failures and the signed-in operator's own account are rejected. If the PIN's owner
 * is logged in elsewhere, the user is asked whether to end that session, and the login is retried
 * with ending enabled. A successful user becomes the current co-driver, and a missing or invalid
 * license for that co-driver leads to the driver's license page before returning. On appearing, an
 * existing co-driver with a token but without a valid license is removed.
 */
using System;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;
using DALSAFEN.Shared.Mobile.Framework.Common.Services.Login;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Xamarin.Essentials;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class AddCoDriverLoginViewModel : BaseSecondaryLoginViewModel
    {
        private readonly ILoginService _loginService;
        private readonly IDriverContextService _driverContextService;
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IPopUpService _popUpService;
        private readonly INetworkAccessAccessor _networkAccessAccessor;

        public AddCoDriverLoginViewModel(ISecurityContextAccessor securityContextAccessor,
            ILoginService loginService,
            IDriverContextService driverContextService,
            IPopUpService popUpService,
            INetworkAccessAccessor networkAccessAccessor)
            : base(securityContextAccessor)
        {
            _loginService = loginService;
            _driverContextService = driverContextService;
            _securityContextAccessor = securityContextAccessor;
            _popUpService = popUpService;
            _networkAccessAccessor = networkAccessAccessor;

            // The command runs PinLogin, which reads the bound Pin at the moment it is tapped.
            PinLoginCommand = new LoggingCommand(PinLogin, "User tapped pin login for codriver", this);
            ButtonText = Strings.SecondaryLogin_AddCodriver;
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();
            // Only a co-driver that is an IUser with a non-empty token is checked, and clearing it
            // means setting the current co-driver to null.
            if (_driverContextService.CurrentCoDriver is IUser currentCoDriver
                && !string.IsNullOrEmpty(currentCoDriver?.Token)
                && !await _driverContextService.IsCurrentCoDriversLicensePresentAndValidAsync())
            {
                Log.Warning("Driver's license for CoDriver is expired or missing, removing CoDriver");
                await _driverContextService.SetCurrentCoDriverAsync(null);
            }
        }

        private async void PinLogin()
        {
            // Clears the old message and shows busy before any check. The finally block resets
            // busy and clears the PIN on every exit path, including the early returns.
            LoginMessage = string.Empty;
            IsLoading = true;

            try
            {
                if (string.IsNullOrWhiteSpace(Pin))
                {
                    LoginMessage = Strings.SecondaryLogin_EnterPin;
                    IsLoading = false;
                    return;
                }

                // The last argument is false here and true in the retry below. The retry only
                // happens after the user confirms ending their other session.
                var loginAttempt = await _loginService
                    .ValidatePinLogin(_securityContextAccessor.MobileGroup.Id, Pin, false);

                // login not successful and user is not unauthorized
                if (!loginAttempt.IsLoginSuccessful && !loginAttempt.IsUnauthorized)
                {
                    // A failure is reported as an unknown operator only when the device has
                    // internet access. Without it, the message points to connectivity instead.
                    if (_networkAccessAccessor.NetworkAccess == NetworkAccess.Internet)
                    {
                        LoginMessage = Strings.SecondaryLogin_Error_CouldNotFindOperator;
                        Log.Info("User tried to add codriver with incorrect pin");
                    }
                    else
                    {
                        LoginMessage = Strings.SecondaryLogin_No_Internet;
                        Log.Info("User tried to add codriver without internet connection");
                    }

                    return;
                }

                // Rejects the signed-in operator as their own co-driver. This check also runs for
                // unauthorized results, before the end-session prompt is shown.
                if (_securityContextAccessor.User.Id == loginAttempt.User?.Id)
                {
                    LoginMessage = Strings.SecondaryLogin_Error_SameOperator;
                    Log.Info("Operator tried to add codriver with the same Id");
                    return;
                }

                // user has active session somewhere, prompt to end current session, then end session if yes
                if (loginAttempt.IsUnauthorized)
                {
                    var endSession = await _popUpService.DisplayAlert(Strings.SecondaryLogin_AlreadyLoggedIn, Strings.SecondaryLogin_AlreadyLoggedIn_EndSessionPrompt, Strings.OK, Strings.Cancel);
                    // Cancelling leaves the other session alone and stops here with an
                    // already-logged-in message.
                    if (endSession)
                    {
                        // call again and end this session
                        loginAttempt = await _loginService.ValidatePinLogin(_securityContextAccessor.MobileGroup.Id, Pin, true);
                        // The retry must both succeed and return a user, because that user is
                        // stored as the co-driver below.
                        if (!loginAttempt.IsLoginSuccessful || loginAttempt.User == null)
                        {
                            LoginMessage = _networkAccessAccessor.NetworkAccess == NetworkAccess.Internet
                                ? Strings.SecondaryLogin_Error_CouldNotFindOperator
                                : Strings.SecondaryLogin_No_Internet;
                            Log.Info("User tried to add codriver but ending the other session did not log them in");
                            return;
                        }
                    }
                    else
                    {
                        LoginMessage = Strings.SecondaryLogin_AlreadyLoggedIn;
                        IsLoading = false;
                        return;
                    }
                }

                // Past this point the login result has been checked for success.
                Log.Info($"Operator added codriver {loginAttempt.User?.Name} ({loginAttempt.User?.Id})");

                // The license check below takes no argument, so the co-driver is set first.
                await _driverContextService.SetCurrentCoDriverAsync(loginAttempt.User, shouldRecordToLog: true);

                if (!await _driverContextService.IsCurrentCoDriversLicensePresentAndValidAsync())
                {
                    // The license page is flagged for the co-driver. Its completion pops the
                    // license page and then this login page, replacing its default completion
                    // handling.
                    await Navigator.PushAsync<DriversLicenseViewModel>(DlViewModel =>
                    {
                        DlViewModel.ForCoDriver = true;
                        DlViewModel.OverrideOnComplete = async _ =>
                        {
                            await DlViewModel.Navigator.PopAsync(DlViewModel);
                            await Navigator.PopAsync(this);
                        };
                    });
                }
                else
                {
                    // The license is already valid, so only this login page is popped.
                    await Navigator.PopAsync();
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged. LoginMessage keeps whatever was set before the
                // error.
                Log.Error($"{nameof(PinLogin)} Exception: {e}");
            }
            finally
            {
                Pin = string.Empty;
                IsLoading = false;
            }
        }

        /// <summary>
        /// Groups the mobile group id, PIN, device id and end-session flag as an
        /// ILoginServiceRequest. Its setters are internal.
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
