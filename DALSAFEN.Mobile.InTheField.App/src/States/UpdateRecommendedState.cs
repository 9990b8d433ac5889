/*
 * Shown when the version check reports OutOfDate. When the user continues, it goes to LoginState
 * if a mobile group is stored and to group selection otherwise, and the login type is not
 * consulted.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.InTheField.App.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Mobile.InTheField.App.States
{
    internal class UpdateRecommendedState 
        : BaseApplicationState, IStateViewModel<UpdateRecommendedViewModel>
    {
        private readonly ISecurityContextAccessor _securityContextAccessor;

        /// <summary>
        /// Overridden to false, so this state is reported as not savable in navigation history.
        /// </summary>
        public override bool CanSaveInNavigateHistory => false;

        public UpdateRecommendedState(
            ISecurityContextAccessor securityContextAccessor)
        {
            _securityContextAccessor = securityContextAccessor;
        }

        public override async Task StateEnteredAsync()
        {
            await base.StateEnteredAsync();

            if (CurrentViewModel is UpdateRecommendedViewModel viewModel)
            {
                viewModel.OnContinue += HandleContinue;
            }
        }

        /// <summary>
        /// A stored group leads to PIN login. Without one the user must pick a group first, as in
        /// ApplicationLoadingState's non-email route.
        /// </summary>
        private async Task HandleContinue(object source, ViewModelEventArgs args)
        {
            if (_securityContextAccessor.MobileGroup != null)
            {
                await StateContext.TransitionToAsync<LoginState>();
            }
            else
            {
                await StateContext.TransitionToAsync<MobileGroupSelectionState>();
            }
        }
    }
}
