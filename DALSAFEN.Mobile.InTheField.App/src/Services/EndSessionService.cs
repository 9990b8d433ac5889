/*
 * Shows a session-ended alert and then forces a logout each time the security context raises
 * SessionEnded. The subscription is made in the constructor, so the service only reacts once it
 * has been constructed.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.InTheField.App.Services
{
    public class EndSessionService
    {
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IPopUpService _popUpService;
        private readonly IStateMachine _stateMachine;

        public EndSessionService(ISecurityContextAccessor securityContextAccessor, IPopUpService popUpService, IStateMachine stateMachine)
        {
            _securityContextAccessor = securityContextAccessor;
            _popUpService = popUpService;
            _stateMachine = stateMachine;

            // The handler is an async lambda, so whoever raises SessionEnded does not wait for the
            // alert or the logout to finish.
            _securityContextAccessor.SessionEnded += async (sender, e) => await EndSession();
        }

        public async Task EndSession ()
        {
            // The alert is UI work, so it runs on the main thread, and the logout only begins
            // after the awaited alert completes.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                await _popUpService.DisplayAlert(Strings.Session_Ended, Strings.Session_Ended_Description, Strings.Button_OK);
                Log.Warning("Session ended, logging out");

                // Logout failures are logged and swallowed here, because nothing awaits this work
                // from the event side.
                try
                {
                    await _stateMachine.TransitionToLogout(forceLogout: true);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error logging out");
                }
            });
        }
    }
}
