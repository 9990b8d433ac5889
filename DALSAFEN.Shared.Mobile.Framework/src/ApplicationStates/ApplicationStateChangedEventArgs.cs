/*
 * Pairs the state being left with the state being entered on a state change; the constructor
 * stores both as given, without null checks.
 */
namespace DALSAFEN.Shared.Mobile.Framework.ApplicationStates
{
    public class ApplicationStateChangedEventArgs
    {
        public IApplicationState PreviousState { get; set; }
        public IApplicationState CurrentState { get; set; }

        public ApplicationStateChangedEventArgs(IApplicationState previousState, IApplicationState currentState)
        {
            PreviousState = previousState;
            CurrentState = currentState;
        }
    }
}
