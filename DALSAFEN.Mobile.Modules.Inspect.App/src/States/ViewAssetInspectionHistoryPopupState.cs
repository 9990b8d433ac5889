/*
 * Runs the asset inspection history popup. On entry it makes sure the popup view model is on top
 * of the navigator, adopts it as the current view model, and loads history for the asset and date
 * in the incoming message. Picking an inspection in the popup moves to the single-history state
 * and closes the popup. Missing message data or a view model of the wrong type logs an error and
 * returns to the previous state.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Common.Messages;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels.Popups;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
    internal class ViewAssetInspectionHistoryPopupState :
        BaseApplicationState,
        IStateViewModel<AssetInspectionHistoryViewModel>
    {
        public override async Task StateEnteredAsync()
        {
            await base.StateEnteringAsync();

            // When the top view model is not the popup, one is pushed and the new top becomes this
            // state's current view model.
            IViewModel topViewModel = this?.CurrentViewModel?.Navigator?.GetTopViewModel();

            //need to launch modal if not already launched after bootstrapper
            if(topViewModel?.GetType() != typeof(AssetInspectionHistoryViewModel))
            {
                this.CurrentViewModel?.Navigator?.PushAsync(typeof(AssetInspectionHistoryViewModel), null, true);
                topViewModel = this?.CurrentViewModel?.Navigator?.GetTopViewModel();
                this.CurrentViewModel = topViewModel;
            }

            //now set popup event handler
            if (this.CurrentViewModel is AssetInspectionHistoryViewModel viewModel)
            {
                if(this.InitialData is ViewAssetInspectionHistoryMessage message)
                {
                    // Removing the handler before adding it keeps exactly one subscription if the
                    // state is entered again with the same view model instance.
                    viewModel.InspectionDetailsRequested -= ViewModel_InspectionDetailsRequested;
                    viewModel.InspectionDetailsRequested += ViewModel_InspectionDetailsRequested;
                    await viewModel.LoadDataForDateAndAsset(message.CoreAssetId, message.MaxHistoryDateTime);
                    // Returning here skips the error path below, which is reached only when the
                    // view model or the message is wrong.
                    return;
                }
            }

            Log.Error("ViewAssetInspectionHistoryPopupState - Invalid data or config, exiting");
            await this.StateContext.TransitionToPreviousAsync(true);
        }

        public override Task StateExitedAsync()
        {
            if(this.CurrentViewModel is AssetInspectionHistoryViewModel viewModel)
            {
                // Detached on exit so that later selections in this view model no longer trigger
                // transitions from this state.
                viewModel.InspectionDetailsRequested -= ViewModel_InspectionDetailsRequested;
            }
            return base.StateExitedAsync();
        }

        private void ViewModel_InspectionDetailsRequested(object sender, IInspection selectedInspection)
        {
            //need to transition before popping the view model, in case this was the last page (need new page to load)
            this.StateContext.TransitionToAsync<ViewSingleHistoryState>(selectedInspection, false);
            this.CurrentViewModel?.Navigator?.PopAsync(this.CurrentViewModel?.GetType(), true);
        }
    }
}
