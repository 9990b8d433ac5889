/*
 * Runs a wait screen that copies the asset, trailer, inspection type and hours-of-service trip id
 * from the shared inspect context onto the active inspection, finalizes it through the inspection
 * service, then broadcasts an InspectionCompletedMessage when the inspection has a non-empty core
 * asset id. Navigation then depends on InspectionType: with no type (the initial inspection)
 * history is cleared and the inspection module is opened, otherwise the state steps back until the
 * current state comes from another assembly. Last, it clears the active inspection and type from
 * the context, and also the selected asset when an hours-of-service trip was attached.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Enums;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Mobile.Modules.Common.Messages;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
    /// <summary>
    /// Wait-screen state that finalizes the active inspection on entry and then leaves on its own;
    /// it reads, writes and clears fields of the shared inspect context.
    /// </summary>
    internal class FinalizeInspectionState : BaseApplicationState, IStateViewModel<WaitViewModel>
    {
        #region Fields

        /// <summary>
        /// Shared inspection context: read to fill in the inspection, flagged complete after
        /// saving, and partly cleared at the end of StateEnteredAsync.
        /// </summary>
        private readonly IInspectContextAccessor _inspectContextAccessor;
        private readonly IInspectionService _inspectionService;
        private readonly IPopUpService _popUpService;
        private readonly IMessageDispatcher _messageDispatcher;

        #endregion

        #region Constructors

        public FinalizeInspectionState(IInspectContextAccessor inspectContextAccessor, 
            IPopUpService popUpService,
            IInspectionService inspectionService,
            IMessageDispatcher messageDispatcher)
        {
            _inspectContextAccessor = inspectContextAccessor;
            _inspectionService = inspectionService;
            _popUpService = popUpService;
            _messageDispatcher = messageDispatcher;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns false so this state is kept out of the saved navigation history.
        /// </summary>
        public override bool CanSaveInNavigateHistory { get { return false; } }

        #endregion

        #region Public and Overriden Methods

        public override async Task StateEnteredAsync()
        {
            // Null-conditional access throughout, so a partly filled context cannot make this log
            // line throw.
            Log.Info("FinalizeInspectionState started for inspection " +
                $"{_inspectContextAccessor?.ActiveInspection?.MobileInspectionId} " +
                $"on asset {_inspectContextAccessor?.SelectedAsset?.Name} [{_inspectContextAccessor?.SelectedAsset?.Id}] for " +
                $"inspection template {_inspectContextAccessor?.SelectedFormTemplate?.Name} [{_inspectContextAccessor?.SelectedFormTemplate?.Id}]");

            await base.StateEnteredAsync();

            // Clear our navigation history if this the initial inspection
            if (!_inspectContextAccessor.InspectionType.HasValue)
            {
                StateContext.ClearNavigationHistory();
            }

            // display the wait screen to the operator letting them know the inspection is complete
            if (CurrentViewModel is WaitViewModel vm)
            {
                vm.WaitTitle = "Completing inspection.";
            }

            // save and complete the inspection
            var inspection = _inspectContextAccessor.ActiveInspection;
            if (inspection != null)
            {
                inspection.CoreAssetId = _inspectContextAccessor.SelectedAsset?.CoreAssetId;
                inspection.TrailerNumber = _inspectContextAccessor.TrailerNumber;
                inspection.InspectionType = _inspectContextAccessor.InspectionType;
                inspection.HoursOfServiceAssetTripId = _inspectContextAccessor.HoursOfServiceAssetTripId;
                // Keeps an existing mobile id and only creates a new Guid when none was assigned
                // yet.
                inspection.MobileInspectionId = inspection.MobileInspectionId ?? System.Guid.NewGuid();
            }

            await _inspectionService.FinalizeInspectionAsync(inspection);
            // Set before any navigation so that CanNavigateBack below returns true without the
            // leave-page prompt.
            _inspectContextAccessor.InspectionComplete = true;

            BroadcastCompletedInspection(inspection);

            // transition to the previous state if the transition is in the same title space; otherwise, if the inspection is the initial inspection, go home
            if (!_inspectContextAccessor.InspectionType.HasValue)
            {
                await StateContext.TransitionToModuleAsync<InspectionModule>();
            }
            else
            {
                // Steps back one state at a time while the current state's type is defined in this
                // assembly; the loop also stops once there is no current state.
                while (StateContext.CurrentState?.GetType().Assembly == this.GetType().Assembly)
                    await StateContext.TransitionToPreviousAsync();
            }

            // ActiveInspection is still set here because it is only cleared at the end of the
            // method.
            Log.Info($"FinalizeInspectionState ended for inspection {_inspectContextAccessor?.ActiveInspection?.MobileInspectionId}");

            // HoursOfServiceAssetTripId on the inspection was copied from the context above, so
            // this tests the context's trip id as it was at the start.
            if (_inspectContextAccessor?.ActiveInspection?.HoursOfServiceAssetTripId != null)
            {
                Log.Info($"FinalizeInspectionState ending, clearing selected HOS asset {_inspectContextAccessor?.SelectedAsset?.Name} " +
                    $"[{_inspectContextAccessor?.SelectedAsset?.Id}] {_inspectContextAccessor?.SelectedAsset?.CoreAssetId}");
                _inspectContextAccessor.SelectedAsset = null;
            }

            // Reset after navigation so the next inspection starts without a type, which later
            // counts as an initial inspection again.
            _inspectContextAccessor.ActiveInspection = null;
            _inspectContextAccessor.InspectionType = null;
        }

        /// <summary>
        /// Returns true once the inspection is complete; otherwise returns whatever the user
        /// chooses in the leave-page pop-up.
        /// </summary>
        public override Task<bool> CanNavigateBack()
        {
            if (_inspectContextAccessor.InspectionComplete) return Task.FromResult(true);
            return _popUpService.DisplayAlert("Leaving page", "If you leave this page, all data entered for the current inpection may be lost.  Are you sure you want to leave this page?", "Yes", "No");
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Builds an InspectionCompletedMessage from the finalized inspection and dispatches it,
        /// deriving the post-trip and trailer flags from its DVIR inspection type.
        /// </summary>
        public void BroadcastCompletedInspection(Common.Models.Inspections.IInspection inspection)
        {
            // No message is sent when CoreAssetId is null or Guid.Empty, for example an asset
            // whose CoreAssetId is not set.
            if (inspection?.CoreAssetId != null)
            {
                if (inspection?.CoreAssetId != System.Guid.Empty)
                {
                    // PostTripTrailer counts as both post-trip and trailer. For example,
                    // PreTripTrailer gives IsPostTrip false and IsTrailer true.
                    bool isPostTrip = inspection.InspectionType == DvirInspectionType.PostTripVehicle ||
                                        inspection.InspectionType == DvirInspectionType.PostTripTrailer;
                    bool isTrailer = inspection.InspectionType == DvirInspectionType.PreTripTrailer ||
                                        inspection.InspectionType == DvirInspectionType.PostTripTrailer;

                    var message = new InspectionCompletedMessage()
                    {
                        AssetName = inspection.AssetText,
                        BranchName = inspection.AssetBranch,
                        CoreAsssetId = inspection.CoreAssetId,
                        HoursOfServiceAssetTripId = inspection.HoursOfServiceAssetTripId,
                        InspectionId = inspection.Id,
                        InspectionCompletedTimestamp = inspection.InspectedOn,
                        InspectionTemplateId = inspection.FormTemplateId,
                        IsPostTrip = isPostTrip,
                        IsTrailer = isTrailer,
                        OperatorId = inspection.OperatorId,
                        TrailerNumber = inspection.TrailerNumber,
                    };
                    _messageDispatcher.Dispatch(message);
                }
            }
        }

        #endregion
    }
}
