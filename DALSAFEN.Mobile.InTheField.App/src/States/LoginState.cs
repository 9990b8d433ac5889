/*
 * Controls the PIN login screen. On entry it clears navigation history, passes the current mobile
 * group to the view model and subscribes to its success and change-group events. It unsubscribes
 * again on exit. A successful login clears the selected asset and the PIN, and stores the view
 * model's group if none is set. It then asks each authorized module for its required permissions
 * in turn.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Mobile.InTheField.App.States
{
    internal class LoginState 
        : BaseApplicationState, IStateViewModel<LoginViewModel>
    {
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IInspectContextAccessor _contextAccessor;

        public LoginState(
            ISecurityContextAccessor securityContextAccessor,
            IInspectContextAccessor contextAccessor)
        {
            _securityContextAccessor = securityContextAccessor;
            _contextAccessor = contextAccessor;
        }

        public override async Task StateEnteredAsync()
        {
            await base.StateEnteredAsync();
            // Clearing history, together with CanNavigateBack returning false, leaves the user no
            // way back from login to an earlier screen.
            StateContext?.ClearNavigationHistory();
            if (CurrentViewModel is LoginViewModel viewModel)
            {
                // May be null. The view model then carries no group, and LoginSuccessful will not
                // fill one in.
                viewModel.MobileGroup = _securityContextAccessor.MobileGroup;
                viewModel.OnLoginSuccessful += LoginSuccessful;
                viewModel.OnMobileGroupChangeRequested += ChangeMobileGroupAsync;
            }
        }

        public override Task StateExitedAsync()
        {
            if (CurrentViewModel is LoginViewModel viewModel)
            {
                // Removing the handlers on exit stops repeated entries from stacking duplicate
                // subscriptions, which would run LoginSuccessful more than once per login.
                viewModel.OnLoginSuccessful -= LoginSuccessful;
                viewModel.OnMobileGroupChangeRequested -= ChangeMobileGroupAsync;
            }

            return base.StateExitedAsync();
        }

        public override Task<bool> CanNavigateBack()
        {
            return Task.FromResult(false);
        }

        internal async Task LoginSuccessful(object source, ViewModelEventArgs args)
        {
            _contextAccessor.SelectedAsset = null;

            if (CurrentViewModel is LoginViewModel viewModel)
            {
                viewModel.Pin = null;

                // Fills the security context only when it has no group. An already stored group is
                // never replaced by the view model's.
                if (_securityContextAccessor.MobileGroup == null 
                    && viewModel.MobileGroup != null)
                {
                    _securityContextAccessor.MobileGroup = viewModel.MobileGroup;
                }
            }

            await CheckForRequiredPermissions();
        }

        private Task ChangeMobileGroupAsync(object source, ViewModelEventArgs args)
        {
            // The group must be cleared first. MobileGroupSelectionState jumps straight back to
            // LoginState when a group is still set.
            _securityContextAccessor.MobileGroup = null;
            return StateContext.TransitionToAsync<MobileGroupSelectionState>();
        }

        private async Task CheckForRequiredPermissions()
        {
            var modules = _securityContextAccessor?.GetAuthorizedModules();

            // A null accessor, a null module list or an empty list all return without any
            // permission request.
            if (modules?.Any() != true)
            {
                return;
            }

            foreach (var module in modules)
            {
                // Awaited one at a time, so each module's permission prompt finishes before the
                // next module's starts.
                await module.RequestRequiredPermissions();
            }
        }
    }
}
