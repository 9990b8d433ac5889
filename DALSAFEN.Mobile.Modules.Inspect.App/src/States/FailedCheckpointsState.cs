/*
 * State that shows an inspection's failed checkpoints and handles the user's request to save the
 * ones left unresolved. The inspection arrives as InitialData on entry; it is handed to the view
 * model and also kept in a field for the later save. The save handler is attached on entry and
 * detached on exit. A save builds an UnresolvedComponentsData, drops one screen from history, and
 * warns if any components are still unresolved. It then moves to SaveUnresolvedComponentsState
 * with a flag saying whether sign-off should follow.
 */
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
    internal class FailedCheckpointsState : BaseApplicationState, IStateViewModel<FailedCheckpointsViewModel>
    {
        public override bool CanSaveInNavigateHistory => false;

        /// <summary>
        /// Set only in StateEnteredAsync, and only when InitialData is an IInspection.
        /// SaveUnresolvedComponents reads ServerInspectionId from it.
        /// </summary>
        private IInspection _inspection;

        private readonly IPopUpService _popUpService;

        public FailedCheckpointsState(IPopUpService popUpService, IInspectContextAccessor contextAccessor = null)
        {
            _popUpService = popUpService;
        }

        public override async Task StateEnteredAsync()
        {
            // When InitialData is not an IInspection, nothing is stored and no save handler is
            // attached.
            if (InitialData is IInspection inspection)
            {
                _inspection = inspection;
                if (CurrentViewModel is FailedCheckpointsViewModel viewModel)
                {
                    viewModel.SetData(inspection);
                    viewModel.OnSaveUnresolvedComponents += SaveUnresolvedComponents;
                }
            }

            await base.StateEnteredAsync();
        }

        public override async Task StateExitedAsync()
        {
            await base.StateExitedAsync();

            if (CurrentViewModel is FailedCheckpointsViewModel viewModel)
            {
                viewModel.OnSaveUnresolvedComponents -= SaveUnresolvedComponents;
            }
        }

        /// <summary>
        /// Does nothing unless the event's info is the FailedCheckpointsViewModel. That view model
        /// supplies both the unresolved component ids and the names shown in the warning.
        /// </summary>
        internal async Task SaveUnresolvedComponents(object source, ViewModelEventArgs e)
        {
            if (e.GetInfo() is FailedCheckpointsViewModel failedCheckpointsVm)
            {
                var unresolvedMustFixComponents = failedCheckpointsVm.UnresolvedComponents;
                var initialData = new UnresolvedComponentsData
                {
                    InspectionId = _inspection.ServerInspectionId,
                    ComponentsIds = unresolvedMustFixComponents,
                };

                // One previous screen is removed from the history before moving on.
                StateContext.RemovePreviousScreensFromHistory(1);

                // A non-empty list shows the warning and sets ShouldTransitionToSignOff to false.
                // For example, two unresolved ids list their checkpoint names in the alert and
                // give false. An empty list skips the alert and gives true.
                if (unresolvedMustFixComponents.Any())
                {
                    await _popUpService.DisplayAlert("WARNING", $"The checkpoint(s) that were marked as not resolved, " +
                        $"please do not operate this asset until the issues have been corrected.\n\n" +
                        $"{failedCheckpointsVm.FailedCheckpointNames}", "Acknowledge & Close");

                    initialData.ShouldTransitionToSignOff = false;
                }
                else
                {
                    initialData.ShouldTransitionToSignOff = true;
                }

                await StateContext.TransitionToAsync<SaveUnresolvedComponentsState>(initialData, false);
            }
        }
    }
}
