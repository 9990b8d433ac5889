/*
 * Review screen shown before completing an inspection: on entry it hands the context's active
 * inspection to the view model, and once the view model is set it wires three events. Edit goes
 * back to PerformInspectionState, a selected checkpoint opens ViewInspectionImageState, and
 * complete shows a warning for failed critical checkpoints on compliance templates before moving
 * to FinalizeInspectionState.
 */
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
    internal class ReviewInspectionState : BaseInspectionInProgressState, IStateViewModel<ReviewInspectionViewModel>
    {
        #region Fields

        /// <summary>
        /// Accessor used by this class; the base class receives its own inspect context accessor
        /// through the constructor.
        /// </summary>
        private readonly IInspectContextAccessor _contextAccessor;

        #endregion

        #region Constructors

        public ReviewInspectionState(IInspectContextAccessor contextAccessor,
            IInspectionService inspectionService,
            IPopUpService popUpService,
            IInspectContextAccessor inspectContextAccessor)
            : base(inspectionService, popUpService, inspectContextAccessor)
        {
            _contextAccessor = contextAccessor;
        }

        #endregion

        #region Public and Overriden Methods

        public override async Task StateEnteredAsync()
        {
            await base.StateEnteredAsync();

            if (CurrentViewModel is ReviewInspectionViewModel vm)
            {
                // Uses the base entry logic first, then shows the inspection currently held in the
                // context.
                vm.CurrentInspection = _contextAccessor.ActiveInspection;
            }
        }

        public override async Task SettingViewModelAsync(IViewModel viewModel)
        {
            await base.SettingViewModelAsync(viewModel);

            if (CurrentViewModel is ReviewInspectionViewModel vm)
            {
                vm.OnEditInspection += EditInspection;
                vm.OnCompleteInspection += CompleteInspection;
                vm.OnCheckpointSelected += CheckPointSelectedAsync;
            }
        }

        #endregion

        #region Internal Methods
        internal Task EditInspection(object source, ViewModelEventArgs e)
        {
            // Passes the number of components as the step number, so an inspection with 5
            // components resumes with CurrentStepNumber 5.
            return StateContext.TransitionToAsync<PerformInspectionState>(new PerformInspectionState.PerformInspectionData { CurrentStepNumber = _contextAccessor.ActiveInspection.Components.Count() });
        }

        internal async Task CompleteInspection(object source, ViewModelEventArgs e)
        {
            if (CurrentViewModel is ReviewInspectionViewModel vm)
            {
                // A missing template counts as not compliance, so no warning check is made.
                if (_contextAccessor?.SelectedFormTemplate?.IsComplianceTemplate ?? false)
                {
                    // Counts checkpoints that are critical and whose IsFailed is exactly true;
                    // unset or false results are not counted.
                    var compliancePoints = vm.CurrentInspection.Components.SelectMany(x => x.Checkpoints)
                        .Where(x => x.IsCritical && x.IsFailed == true).Count();
                    if (compliancePoints >= 1)
                    {
                        // The warning only informs the user; completion continues to
                        // FinalizeInspectionState whether or not it was shown.
                        await Application.Current.MainPage.DisplayAlert("Warning",
                            "One or more aspects of the vehicle have been reported with issues on this Inspection. This vehicle should not be operated until the issue has been signed off by a Mechanic",
                            "Okay");
                    }
                }
            }

            Log.Info($"ReviewInspectionState - Operator completing inspection {(CurrentViewModel as ReviewInspectionViewModel)?.Inspection?.MobileInspectionId}");
            await StateContext.TransitionToAsync<FinalizeInspectionState>();
        }

        internal Task CheckPointSelectedAsync(object source, ViewModelEventArgs e)
        {
            // Only checkpoint info leads to the image view; any other info, or no event args,
            // leaves the screen as it is.
            if (e?.GetInfo() is Common.Models.Inspections.IInspectionCheckpoint checkpoint)
            {
                return StateContext.TransitionToAsync<ViewInspectionImageState>(checkpoint);
            }
            return Task.CompletedTask;
        }

        #endregion
    }
}
