/*
 * Pairs the approvals tab view with a view model whose behavior comes entirely from
 * BaseApprovalsTabViewModel.
 */
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Tabs;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs
{
    class ApprovalsTabViewModel : BaseApprovalsTabViewModel, IViewModelFor<ApprovalsTabView>
    {
        /// <summary>
        /// Passes both dependencies straight to the base constructor; nothing is stored or checked
        /// here.
        /// </summary>
        public ApprovalsTabViewModel(IPendingRequestsContext pendingRequestsContext, IStateMachine stateMachine) : base(pendingRequestsContext, stateMachine)
        {
        }
    }
}
