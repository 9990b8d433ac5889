/*
 * Transient state that creates a new inspection from the selected form template and the current
 * user, stores it as the active inspection, and then goes straight on to PerformInspectionState.
 */
using System.Threading.Tasks;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.Inspect.App.States
{
    internal class BeginNewInspectionState : BaseApplicationState, IStateViewModel<EmptyViewModel>
    {
        private readonly IInspectContextAccessor _contextAccessor;
        private readonly IInspectionFactory _inspectionFactory;
        private readonly ISecurityContextAccessor _securityContextAccessor;

        public override bool CanSaveInNavigateHistory => false;
        public BeginNewInspectionState(IInspectContextAccessor contextAccessor,
            IInspectionFactory inspectionFactory,
            ISecurityContextAccessor securityContextAccessor)
        {
            _contextAccessor = contextAccessor;
            _inspectionFactory = inspectionFactory;
            _securityContextAccessor = securityContextAccessor;
        }

        /// <summary>
        /// Always returns false. On the success path the transition to PerformInspectionState has
        /// already been requested by then, so this state serves only as a setup step.
        /// </summary>
        public async override Task<bool> StateEnteringAsync()
        {
            // If the base refuses entry, no inspection is created.
            if (!(await base.StateEnteringAsync()))
            {
                return false;
            }


            var selectedTemplate = _contextAccessor.SelectedFormTemplate;
            var newInspection = _inspectionFactory.CreateNewInspection(selectedTemplate, _securityContextAccessor.User);
            // The inspection is stored in the shared context before the transition, so the next
            // state can find it there.
            _contextAccessor.ActiveInspection = newInspection;

            await StateContext.TransitionToAsync<PerformInspectionState>(null, false);

            return false;
        }
    }
}
