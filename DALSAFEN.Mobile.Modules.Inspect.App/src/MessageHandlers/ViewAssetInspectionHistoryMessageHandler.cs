/*
 * Routes messages whose action string equals the full type name of
 * ViewAssetInspectionHistoryMessage to the state machine, which moves to the inspection history
 * popup state.
 */
using DALSAFEN.Mobile.Modules.Common.Messages;
using DALSAFEN.Mobile.Modules.Inspect.App.States;
using DALSAFEN.Shared.Mobile.Framework.Common.MessageHandler;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;

namespace DALSAFEN.Mobile.Modules.Inspect.App.MessageHandlers
{
    #region ViewAssetInspectionHistoryMessageHandler
    class ViewAssetInspectionHistoryMessageHandler : IMessageHandler
    {
        private readonly IStateMachine _stateMachine;

        public ViewAssetInspectionHistoryMessageHandler(IStateMachine stateMachine)
        {
            _stateMachine = stateMachine;
        }
        #region IMessageHandler implementation
        public bool CanHandleAction(string action)
        {
            // The comparison is exact and case-sensitive against the type's namespace-qualified
            // name, so a sender must use that same string.
            return action == typeof(ViewAssetInspectionHistoryMessage).ToString();
        }

        public void HandleAction(IMessage message)
        {
            // Wraps the generic message in its typed form before passing it to the popup state.
            var viewAssetInspectionHistoryMessage = new ViewAssetInspectionHistoryMessage(message);
            _stateMachine.TransitionToAsync<ViewAssetInspectionHistoryPopupState>(viewAssetInspectionHistoryMessage);
        }
#endregion
    }
#endregion
}
