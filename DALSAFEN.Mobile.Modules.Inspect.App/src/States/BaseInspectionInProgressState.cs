/*
 * Base state for screens where an inspection is being filled in, and it guards leaving them. While
 * the shared inspect context reports the inspection as not complete, the user is asked to confirm
 * leaving. A confirmed leave cancels the inspection held by the current view model before
 * navigation goes on.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
    internal class BaseInspectionInProgressState : BaseApplicationState
    {
        private readonly IInspectionService _inspectionService;
        private readonly IPopUpService _popUpService;
        private readonly IInspectContextAccessor _inspectContextAccessor;

        public BaseInspectionInProgressState(IInspectionService inspectionService, IPopUpService popUpService, IInspectContextAccessor inspectContextAccessor)
        {
            _inspectionService = inspectionService;
            _popUpService = popUpService;
            _inspectContextAccessor = inspectContextAccessor;
        }

        /// <summary>
        /// Back navigation goes through the same confirmation as any other way of leaving.
        /// </summary>
        public override Task<bool> CanNavigateBack() => CanNavigateAway();

        /// <summary>
        /// Returns true at once when the inspection is complete; otherwise it returns the user's
        /// answer. The inspection is cancelled only when the user answers Yes and the view model
        /// implements IHasInspection. Answering No leaves the inspection untouched.
        /// </summary>
        protected async Task<bool> CanNavigateAway()
        {
            if (!_inspectContextAccessor.InspectionComplete)
            {
                var userWantsToLeave = await _popUpService.DisplayAlert("Leaving page",
                        "If you leave this page, all data entered for the current inspection will be lost.  Are you sure you want to leave this page?",
                        "Yes",
                        "No");

                if (userWantsToLeave && CurrentViewModel is IHasInspection inspInProgressViewModel)
                {
                    await _inspectionService.CancelInspectionAsync(inspInProgressViewModel.Inspection);
                }
                return userWantsToLeave;
            }
            return true;
        }
    }

}
