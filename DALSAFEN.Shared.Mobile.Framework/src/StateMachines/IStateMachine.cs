/*
 * Declares app-level flow as transitions to IApplicationState or IModule types, each optionally
 * carrying initial data, plus a state-changed event and a CurrentState property. Page work goes
 * through an INavigator supplied by SetNavigator. History can be cleared completely or trimmed by
 * a given number of screens.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Models;

namespace DALSAFEN.Shared.Mobile.Framework.StateMachines
{
    public interface IStateMachine
    {
        event EventHandler<ApplicationStateChangedEventArgs> ApplicationStateChanged;
        Task TransitionToAsync<TState>(object initalData = null, bool forceNewPage = false)
            where TState : class, IApplicationState;
        Task TransitionToAsync(Type newState, object initalData = null, bool forceNewPage = false);

        Task TransitionToModuleAsync<TModule>(object initialData = null)
            where TModule : class, IModule;
        Task TransitionToModuleAsync(Type newModule, object initialData = null);
        Task TransitionToPreviousAsync(bool animate = true);
        Task TransitionToRootMenuAsync();
        /// <summary>
        /// forceLogout defaults to false, so callers have to opt in to the forced path.
        /// </summary>
        Task TransitionToLogout(object initalData = null, bool forceLogout = false);
        IApplicationState CurrentState { get; }
        void SetNavigator(INavigator navigator);
        void ClearNavigationHistory();
        void RemovePreviousScreensFromHistory(int numberOfScreens);
    }
}
