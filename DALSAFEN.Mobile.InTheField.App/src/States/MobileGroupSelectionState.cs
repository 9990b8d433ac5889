/*
 * Shows the list of cached mobile groups for the user to pick from. If a group is already set on
 * entry, it forwards straight to LoginState without loading anything. Otherwise it fills the view
 * model with the cached groups and listens for a selection. The chosen group is stored in the
 * security context before the transition to login. The handler is removed again on exit.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.App.States
{
    internal class MobileGroupSelectionState 
        : BaseApplicationState, IStateViewModel<MobileGroupSelectionViewModel>
    {
        private readonly IMobileGroupService _mobileGroupService;
        private readonly ISecurityContextAccessor _securityContextAccessor;

        public MobileGroupSelectionState(
            IMobileGroupService mobileGroupService,
            ISecurityContextAccessor securityContextAccessor,
            IInspectContextAccessor contextAccessor,
            IPrivacyPolicyService privacyPolicyService)
        {
            _mobileGroupService = mobileGroupService;
            _securityContextAccessor = securityContextAccessor;
        }

        public override async Task StateEnteredAsync()
        {
            await base.StateEnteredAsync();
            // With a group already chosen, this goes to login and the rest of the method
            // is skipped.
            if (_securityContextAccessor.MobileGroup != null)
            {
                await StateContext.TransitionToAsync<LoginState>();
                return;
            }

            // Only the cached groups are read here, and no refresh is requested.
            var mobileGroups = await _mobileGroupService.GetCachedMobileGroupsAsync();

            if (base.CurrentViewModel is MobileGroupSelectionViewModel viewModel)
            {
                // Wraps the cached result in a new ObservableCollection so the view can bind to
                // it.
                viewModel.MobileGroups = new ObservableCollection<IMobileGroup>(mobileGroups);
                viewModel.OnMobileGroupSelected += MobileGroupSelectedAsync;
            }

        }

        public override Task StateExitedAsync()
        {
            if (base.CurrentViewModel is MobileGroupSelectionViewModel viewModel)
            {
                viewModel.OnMobileGroupSelected -= MobileGroupSelectedAsync;
            }
            return base.StateExitedAsync();
        }

        private async Task MobileGroupSelectedAsync(object source, ViewModelEventArgs args)
        {
            // Info that is not an IMobileGroup leaves the stored group unchanged, but the
            // transition to LoginState below still happens.
            if (args.GetInfo() is IMobileGroup group)
            {
                _securityContextAccessor.MobileGroup = group;
            }

            await StateContext.TransitionToAsync<LoginState>();
        }
    }
}
