/*
 * Shows one past inspection. On entry it takes the inspection from InitialData, refreshes it
 * through IInspectionHistoryService and hands the result to the view model. Selecting a checkpoint
 * opens ViewInspectionImageState with that checkpoint. The _hasNavigatedToImage flag links these
 * two steps, so coming back from the image screen keeps the inspection already loaded instead of
 * fetching it again.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Views;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
    internal class ViewSingleHistoryState : BaseApplicationState,
        IStateViewModel<ViewSingleHistoryViewModel>
    {
        private IInspection _inspection;
        private readonly IInspectionHistoryService _inspectionHistoryService;

        private bool _hasNavigatedToImage = false;

        public ViewSingleHistoryState(IInspectionHistoryService inspectionHistoryService)
        {
            _inspectionHistoryService = inspectionHistoryService;
        }

        public override async Task StateEnteredAsync()
        {
            await base.StateEnteredAsync();
            
            if (_hasNavigatedToImage)
            {
                // we don't need to refresh the inspection if we're going back 
                // from viewing the dvir image page
                return;
            }

            _inspection = InitialData as IInspection;

            IViewModel currentViewModel = CurrentViewModel;
            if (currentViewModel is ViewSingleHistoryViewModel viewModel)
            {
                // There is no catch here. If the refresh throws, the finally block clears
                // IsLoading and the exception passes to the caller, leaving CurrentInspection
                // unchanged.
                viewModel.IsLoading = true;
                try
                {
                    // Images come from the server only; local files are not loaded here.
                    _inspection = await _inspectionHistoryService.RefreshInpectionAsync(_inspection, downloadImages: false);
                    viewModel.CurrentInspection = _inspection;
                }
                finally
                {
                    viewModel.IsLoading = false;
                }
            }
        }

        public override async Task SettingViewModelAsync(IViewModel viewModel)
        {
            // The check below reads CurrentViewModel rather than the viewModel parameter. The
            // handlers are wired only if that property already refers to the single-history view
            // model after the base call.
            await base.SettingViewModelAsync(viewModel);
            if (CurrentViewModel is ViewSingleHistoryViewModel vm)
            {
                vm.OnBack += ViewHistory;
                vm.OnCheckpointSelected += CheckPointSelectedAsync;
            }
        }

        internal Task ViewHistory(object source, ViewModelEventArgs e)
        {
            // Transitions with no initial data; the history state reloads its list on entry
            // anyway.
            return StateContext.TransitionToAsync<ViewInspectionHistoryState>();
        }

        internal Task CheckPointSelectedAsync(object source, ViewModelEventArgs e)
        {
            // The null-conditional call means a null event argument, like info that is not a
            // checkpoint, leaves the flag unset and performs no navigation.
            if (e?.GetInfo() is IInspectionCheckpoint checkpoint)
            {
                _hasNavigatedToImage = true;
                return StateContext.TransitionToAsync<ViewInspectionImageState>(checkpoint);
            }

            return Task.CompletedTask;
        }
    }
}
