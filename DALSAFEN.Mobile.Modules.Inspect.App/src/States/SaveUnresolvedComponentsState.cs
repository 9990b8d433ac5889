/*
 * Shows a wait screen while the unresolved component ids from the initial data are saved for an
 * inspection through the unverified-inspection service. Afterwards it goes to sign-off of the
 * prior unverified inspection when asked and one exists, to BeginNewInspectionState when asked and
 * none exists, and to asset selection otherwise.
 */
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Services;
using System.Threading.Tasks;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
    /// <summary>
    /// Initial data for SaveUnresolvedComponentsState: the inspection id, its unresolved component
    /// ids, and whether to continue to sign-off afterwards.
    /// </summary>
    public class UnresolvedComponentsData
    {
        public int InspectionId { get; set; }
        public List<int> ComponentsIds { get; set; }
        public bool ShouldTransitionToSignOff { get; set; }
    }

    class SaveUnresolvedComponentsState : BaseApplicationState, IStateViewModel<WaitViewModel>
    {
        readonly IUnverifiedInspectionService _priorInspectionService;
        readonly IPopUpService _popUpService;

        /// <summary>
        /// Returns false so this saving screen is kept out of the saved navigation history.
        /// </summary>
        public override bool CanSaveInNavigateHistory { get { return false; } }

        public SaveUnresolvedComponentsState(IUnverifiedInspectionService priorInspectionService, IPopUpService popUpService)
        {

            _priorInspectionService = priorInspectionService;
            _popUpService = popUpService;
        }

        #region Overriden Methods

        public async override Task StateEnteredAsync()
        {
            await base.StateEnteredAsync();
            if (CurrentViewModel is WaitViewModel vm)
            {
                vm.WaitTitle = "Saving Components";
            }

            // Missing initial data, or data of another type, yields null: nothing is saved and no
            // transition happens, so the wait screen stays up.
            UnresolvedComponentsData componentData = InitialData as UnresolvedComponentsData;

            if (componentData != null)
            {
                await _priorInspectionService.SaveUnresolvedComponents(componentData.InspectionId, componentData.ComponentsIds);

                if (componentData.ShouldTransitionToSignOff)
                {
                    // Fetched after the save, so the prior-inspection lookup happens once the
                    // components have been stored.
                    var priorInspection = await _priorInspectionService.GetUnverifiedInspectionAsync();
                    if(priorInspection == null){
                        await StateContext.TransitionToAsync<BeginNewInspectionState>(null, false);
                        return;
                    }

                    await StateContext.TransitionToAsync<SignOffPriorInspectionState>(new SignOffPriorInitialData(priorInspection, false), false);
                    return;
                }

                // Reached only when no sign-off was requested.
                await StateContext.TransitionToAsync<SelectAssetState>(null, false);
            }
        }


        /// <summary>
        /// Always asks the user, even once saving is done.
        /// </summary>
        public override async Task<bool> CanNavigateBack()
        {
            return await _popUpService.DisplayAlert("Leaving page", "If you leave this page, you may not finish saving.  Are you sure you want to leave this page?", "Yes", "No");
        }
        #endregion
    }
}
