/*
 * Shell navigator that skips the base Navigating handling for repeated navigation events while the
 * state machine stays on the same instance of one of four states: hours of service, motor carrier
 * selection, locate status or unfinished items. Every other event is passed to the base navigator.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.App.States;
using DALSAFEN.Mobile.Modules.Locate.App.States;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.InTheField.App.StateMachines
{
    public class InTheFieldShellNavigator : ShellNavigator
    {
        private readonly IStateMachine _stateMachine;
        private IApplicationState _previousState;

        public InTheFieldShellNavigator(Shell shell, IStateMachine stateMachine)
            : base(shell, stateMachine)
        {
            _stateMachine = stateMachine;
        }

        protected override void Shell_Navigating(object sender, ShellNavigatingEventArgs e)
        {
            // For example, the first event after entering LocateStatusState reaches the base
            // because the state changed, while a second event in that same instance is skipped.
            if (!ReferenceEquals(_previousState, _stateMachine.CurrentState) ||
            (!(_stateMachine.CurrentState is HoursOfServiceState) && 
            !(_stateMachine.CurrentState is DALSAFEN.Mobile.Modules.HoursOfService.App.SelectMotorCarrierState) &&
            !(_stateMachine.CurrentState is LocateStatusState) &&
            !(_stateMachine.CurrentState is UnfinishedItemsState)))
            {
                base.Shell_Navigating(sender, e);
            }

            // This is recorded after every event, whether or not the base ran, so the next event
            // is compared against it.
            _previousState = _stateMachine.CurrentState;
        }

    }
}
