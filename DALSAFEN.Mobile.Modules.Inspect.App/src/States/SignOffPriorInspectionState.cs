/*
 * Shows a prior inspection for sign-off and reacts to the operator's choices on that screen.
 * SignOffPriorInitialData carries the inspection and whether failures should be surfaced, and
 * StateEnteredAsync copies both onto the view model. Signing off verifies the inspection with the
 * bytes from the event and returns to the start of the inspection flow. Resolving issues or
 * tapping a checkpoint moves to the failed-checkpoints or image state, and each of those moves
 * sets a flag that decides whether this state is kept in navigation history.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Downloaders;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
    /// <summary>
    /// Passed as InitialData when entering the sign-off state; ShowUnresolvedButton false forces
    /// HasFailures off whatever the inspection's checkpoints hold.
    /// </summary>
    public class SignOffPriorInitialData   
    {
        public IInspection PriorInspection { get; set; }
        public bool ShowUnresolvedButton { get; set; }
        public SignOffPriorInitialData(IInspection priorInspection, bool showUnresolvedButton)
        {
            this.PriorInspection = priorInspection;
            this.ShowUnresolvedButton = showUnresolvedButton;
        }
    }
    internal class SignOffPriorInspectionState : 
        BaseApplicationState, 
        IStateViewModel<SignOffPriorInspectionViewModel>
    {
        /// <summary>
        /// Set from the initial data on entry and used both by verification and by the
        /// failed-checkpoints transition.
        /// </summary>
        private IInspection _priorInspection;
        private readonly IUnverifiedInspectionService _priorInspectionService;
        private readonly INetworkAccessAccessor _networkAccess;
        bool hasNavigatedToIssues = false;
        bool hasNavigatedToImage = false;
        /// <summary>
        /// Whether this state is kept in history depends on whether the operator has left for the
        /// issues or image screens.
        /// </summary>
        public override bool CanSaveInNavigateHistory => hasNavigatedToIssues || hasNavigatedToImage;
        
        public SignOffPriorInspectionState(
            IUnverifiedInspectionService priorInspectionService,
            INetworkAccessAccessor networkAccess,
            IInspectContextAccessor contextAccessor)
        {
            _priorInspectionService = priorInspectionService;
            _networkAccess = networkAccess;
        }

        public override async Task StateEnteredAsync()
        {
            await base.StateEnteredAsync();
            
            if(this.InitialData is SignOffPriorInitialData data)
            {
                _priorInspection = data.PriorInspection;
                if (this.CurrentViewModel is SignOffPriorInspectionViewModel signOffViewModel)
                {
                    signOffViewModel.CurrentInspection = _priorInspection;
                    if (!data.ShowUnresolvedButton)
                    {
                        signOffViewModel.HasFailures = false;
                    }
                    else
                    {
                        // The ternary binds more loosely than &&, so a checkpoint counts only when
                        // it is a checkbox with a non-null IsFailed that is true.
                        signOffViewModel.HasFailures = _priorInspection.Components                                
                                .SelectMany(component => component.Checkpoints)
                                .Any(checkpoint => checkpoint.Type == CheckpointType.Checkbox && checkpoint?.IsFailed != null ? checkpoint.IsFailed.Value : false);
                    }                    
                }
            }
        }

        public override async Task SettingViewModelAsync(IViewModel viewModel)
        {
            await base.SettingViewModelAsync(viewModel);

            if (viewModel is SignOffPriorInspectionViewModel vm)
            {
                vm.OnSignOffCompleted += SignOffCompleted;
                vm.OnResolveIssues += ResolveIssues;
                vm.OnCheckpointSelected += CheckPointSelectedAsync;

            }
        }
        /// <summary>
        /// Clearing hasNavigatedToIssues before verifying removes the issues-screen reason for
        /// keeping this state in history. If verification throws, IsLoading is still cleared but
        /// the exception propagates and no transition happens. If the view model is not the
        /// sign-off one, verification is skipped but the transition still runs.
        /// </summary>
        internal async Task SignOffCompleted(object source, ViewModelEventArgs e)
        {
            hasNavigatedToIssues = false;
            var currentViewModel = this.CurrentViewModel;

            if (currentViewModel is SignOffPriorInspectionViewModel signOffViewModel)
            {
                signOffViewModel.IsLoading = true;
                
                try
                {
                    //verify inspection
                    await _priorInspectionService.VerifyInspectionAsync(_priorInspection, e.GetInfo() as byte[]);
                }
                finally
                {
                    signOffViewModel.IsLoading = false;
                }
            }
            //transition back to start of inspection flow
            await this.StateContext.TransitionToAsync<BeginNewInspectionState>(null, false);
        }

        internal async Task ResolveIssues(object source, ViewModelEventArgs e)
        {
            hasNavigatedToIssues = true;
            await this.StateContext.TransitionToAsync<FailedCheckpointsState>(_priorInspection, false); //false to not inlcude in back nav history
        }
        
        /// <summary>
        /// Only an IInspectionCheckpoint payload opens the image view; anything else, including a
        /// null event, completes without navigating.
        /// </summary>
        internal Task CheckPointSelectedAsync(object source, ViewModelEventArgs e)
        {
            if (e?.GetInfo() is IInspectionCheckpoint item)
            {
                hasNavigatedToImage = true;
                return this.StateContext.TransitionToAsync<ViewInspectionImageState>(item, false);
            }
            else
            {
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Blocks back navigation while the sign-off view model is loading, such as during
        /// verification.
        /// </summary>
        public override Task<bool> CanNavigateBack()
        {
            if (this.CurrentViewModel is SignOffPriorInspectionViewModel signOffViewModel)
            {
                return Task.FromResult(!signOffViewModel.IsLoading);
            }
            return Task.FromResult(true);
        }
    }
}
