/*
 * Application state for the inspection-in-progress screen. When a PerformInspectionViewModel is
 * attached, its OnGoToReview event is wired so the state context moves to ReviewInspectionState.
 * All other setup comes from the base state.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
    internal class PerformInspectionState : BaseInspectionInProgressState, Shared.Mobile.Framework.ApplicationStates.IStateViewModel<PerformInspectionViewModel>
    {
        public PerformInspectionState(
            IInspectionService inspectionService,
            IPopUpService popUpService,
            Common.Services.IInspectContextAccessor inspectContextAccessor)
            : base(inspectionService, popUpService, inspectContextAccessor)
        {
        }

        public override Task SettingViewModelAsync(IViewModel viewModel)
        {
            // Other view model types skip the subscription but still reach the base call below.
            if (viewModel is PerformInspectionViewModel vm)
            {
                vm.OnGoToReview += GoToReview;
            }

            return base.SettingViewModelAsync(viewModel);
        }

        /// <summary>
        /// The transition passes null as its data argument, so this state hands no data to the
        /// review state.
        /// </summary>
        private Task GoToReview(object source, ViewModelEventArgs e) => StateContext.TransitionToAsync<ReviewInspectionState>(null, false);

        public class PerformInspectionData
        {
            public int CurrentStepNumber { get; set; }
        }
    }
}
