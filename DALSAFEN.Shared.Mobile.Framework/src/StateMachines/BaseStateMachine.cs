/*
 * Runs app navigation as a state machine. Each transition resolves an application state from the
 * dependency container and gives it this machine and the initial data. The state's entering hook
 * can veto the move. If it does not, the state is paired with a view model and page, which go to
 * the navigator. Module transitions pop to the root, clear the history and install the module's
 * default state as the main page. Ordinary transitions push the outgoing state onto a history
 * stack, and back transitions pop it. SetNavigator must run before SetMainState or Back, which use
 * the navigator without a null check.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using DALSAFEN.Shared.Mobile.Framework.ApplicationStates;
using DALSAFEN.Shared.Mobile.Framework.Common.DependencyInjector;
using DALSAFEN.Shared.Mobile.Framework.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;
using Raygun4Xamarin.Forms;

namespace DALSAFEN.Shared.Mobile.Framework.StateMachines
{
    public abstract class BaseStateMachine : IStateMachine
    {
        private readonly IDependencyContainer _dependencyContainer;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IViewFactory _viewFactory;

        /// <summary>
        /// The module last entered. It is compared by runtime type, so moving to another instance
        /// of the same module type skips both OnExiting and OnEntering.
        /// </summary>
        private IModule _currentModule;
        /// <summary>
        /// Null until SetNavigator is called; most forward paths tolerate that through
        /// null-conditional calls.
        /// </summary>
        private INavigator _navigator;

        public event EventHandler<ApplicationStateChangedEventArgs> ApplicationStateChanged;

        private IApplicationState _currentState;
        public IApplicationState CurrentState
        {
            get
            {
                return _currentState;
            }
            // Raises ApplicationStateChanged on every assignment, even when the same state is
            // assigned again. The old value is captured before the field is overwritten so the
            // event carries both states.
            private set
            {
                var oldState = _currentState;
                _currentState = value;
                ApplicationStateChanged?.Invoke(this, new ApplicationStateChangedEventArgs(oldState, value));
            }
        }

        /// <summary>
        /// States to return to on back navigation, most recent on top. TransitionToAsync fills it;
        /// module transitions and ClearNavigationHistory empty it.
        /// </summary>
        private readonly Stack<IApplicationState> _stateHistory = new Stack<IApplicationState>();

        public BaseStateMachine(IDependencyContainer dependencyContainer,
                                IViewModelFactory viewModelFactory,
                                IViewFactory viewFactory)
        {
            _dependencyContainer = dependencyContainer;
            _viewModelFactory = viewModelFactory;
            _viewFactory = viewFactory;
        }

        public Task TransitionToModuleAsync<TModule>(object initialData = null)
            where TModule : class, IModule
        {
            return TransitionToModuleAsync(typeof(TModule), initialData);
        }

        public async Task TransitionToModuleAsync(Type moduleType, object initialData = null)
        {
            TrackEvent("TransitionToModuleAsync", CurrentState?.GetType(), moduleType);

            // If the container returns something that is not an IModule, nothing happens beyond
            // the breadcrumb.
            var module = _dependencyContainer.GetInstance(moduleType);
            if (module is IModule newModule)
            {
                if (newModule.DefaultState != null)
                {
                    // When the default state cannot be resolved as an IApplicationState, no module
                    // hooks run and navigation is left as it was.
                    IApplicationState newState = GetStateInstance(newModule.DefaultState, initialData);
                    if (newState != null)
                    {
                        // The old module exits before the stack is reset, and only when the module
                        // type actually changes.
                        if (_currentModule != null && _currentModule.GetType() != newModule.GetType())
                        {
                            await _currentModule?.OnExiting();
                        }

                        var navigation = _navigator?.Navigation;
                        if (navigation != null)
                        {
                            await navigation.PopToRootAsync();
                        }
                        // History is cleared after popping to the root, so back navigation cannot
                        // return into states of the previous module.
                        ClearNavigationHistory();

                        await SetMainState(newState);
                        // This runs after SetMainState even when the state's entering hook
                        // declined, so the module is still recorded and entered in that case.
                        if (_currentModule?.GetType() != newModule.GetType())
                        {
                            _currentModule = newModule;
                            await newModule.OnEntering();
                        }
                    }
                }
                else
                {
                    Log.Warning(newModule.DisplayName + " does not have a DefaultState");
                }
            }
        }

        public Task TransitionToAsync<TState>(object initialData = null, bool forceNewPage = false)
            where TState : class, IApplicationState
        {
            return TransitionToAsync(typeof(TState), initialData, forceNewPage);
        }

        public async Task TransitionToAsync(Type state, object initialData = null, bool forceNewPage = false)
        {
            IApplicationState newState = GetStateInstance(state, initialData);
            TrackEvent("TransitionToAsync", CurrentState?.GetType(), newState?.GetType());

            if (newState != null)
            {
                // Only a state that opts in through CanSaveInNavigateHistory is kept, and the same
                // instance is never pushed twice in a row (reference comparison). For example,
                // going savable A to B to C, with B also savable, leaves the stack as B over A.
                if (CurrentState?.CanSaveInNavigateHistory ?? false)
                {
                    if (_stateHistory.Count > 0)
                    {
                        var lastHistoryState = _stateHistory.Peek();
                        if (lastHistoryState != CurrentState)
                        {
                            _stateHistory.Push(CurrentState);
                        }
                    }
                    else
                    {
                        _stateHistory.Push(CurrentState);
                    }
                }

                // History is updated before NextState runs, so the pushed state stays in history
                // even if the new state declines to enter.
                await NextState(newState, forceNewPage);
            }
        }

        /// <summary>
        /// Stack.Pop throws InvalidOperationException if numberOfScreens exceeds the history count.
        /// Zero or a negative count removes nothing.
        /// </summary>
        public void RemovePreviousScreensFromHistory(int numberOfScreens)
        {
            for (var index = 0; index < numberOfScreens; index++)
            {
                _stateHistory.Pop();
            }
        }

        public async Task TransitionToPreviousAsync(bool animate = true)
        {
            if (_stateHistory.Count > 0)
            {
                // With empty history this method does nothing. Otherwise the current state can
                // veto, and the history entry is popped only after it agrees.
                var canNavigateBack = await CurrentState.CanNavigateBack();
                if (canNavigateBack)
                {
                    IApplicationState previousState = _stateHistory.Pop();
                    TrackEvent("TransitionToAsync", CurrentState.GetType(), previousState.GetType());
                    await Back(previousState, animate);
                }
            }
        }

        public void SetNavigator(INavigator navigator)
        {
            _navigator = navigator;
        }

        public void ClearNavigationHistory()
        {
            _stateHistory.Clear();
        }

        public abstract Task TransitionToLogout(object initalData = null, bool forceLogout = false);

        public abstract Task TransitionToRootMenuAsync();

        private async Task NextState(IApplicationState newState, bool forceNewPage = false)
        {
            // A false result aborts before CurrentState changes, leaving pages and history hooks
            // untouched.
            if (!await newState.StateEnteringAsync())
            {
                return;
            }

            var previousState = CurrentState;
            CurrentState = newState;
            // The resolved type is compared with the previous view model's type to choose between
            // building a new page and reusing the view model.
            Type targetViewModelType = _viewModelFactory.GetViewModelTypeForState(newState);

            Log.Verbose("Transitioning from " + previousState?.GetType()?.Name + " to " + CurrentState?.GetType()?.Name);

            // create a fresh ViewModel if none or a different type exists, otherwise keep the existing ViewModel
            if (forceNewPage || previousState?.CurrentViewModel?.GetType() != targetViewModelType)
            {
                // GetViewModelForState already stores the view model on newState. The state is
                // notified before and after the page is built: SettingViewModelAsync, then page
                // creation, then ViewModelSetAsync.
                var viewModel = _viewModelFactory.GetViewModelForState(newState);

                await newState.SettingViewModelAsync(viewModel);

                CurrentState.CurrentViewModel = viewModel;
                var page = _viewFactory.GetViewForViewModel<Page>(viewModel);
                await newState.ViewModelSetAsync(viewModel);

                Log.Verbose("Creating new ViewModel " + viewModel?.GetType()?.Name + " and View " + page?.GetType()?.Name);
                // Returning here skips StateExitedAsync and StateEnteredAsync, although
                // CurrentState has already changed.
                if (page == null)
                {
                    Log.Error($"Could not find view for view model {targetViewModelType} for state {newState?.GetType()}. Coming from {CurrentState?.GetType()}");
                    return;
                }

                if (viewModel.IsModal)
                {
                    // Both navigators shown wrap a modal page in its own NavigationPage.
                    await (_navigator?.PushModal(page) ?? Task.CompletedTask);
                }
                else
                {
                    // remove any page of the same type from the stack before pushing the new one
                    var existingPage = _navigator?.Navigation?.NavigationStack?.FirstOrDefault(v => v?.GetType() == page?.GetType());
                    if (existingPage != null)
                    {
                        // Only the first page of the same type is removed. Its BindingContext is
                        // cleared first so the old page lets go of its view model.
                        existingPage.BindingContext = null;
                        _navigator?.Navigation?.RemovePage(existingPage);
                    }

                    await (_navigator?.PushPage(page) ?? Task.CompletedTask);
                }

                // OnAppearing runs only for newly created view models; the reuse branch below does
                // not call it.
                viewModel.OnAppearing();
            }
            else
            {
                // Reuse example: if the previous state's view model is a LoginViewModel and the
                // new state also maps to LoginViewModel, that same instance is handed to the new
                // state and no page is pushed, unless forceNewPage is true.
                var viewModel = previousState.CurrentViewModel;
                await newState.SettingViewModelAsync(viewModel);

                CurrentState.CurrentViewModel = viewModel;
                await newState.ViewModelSetAsync(viewModel);

                Log.Verbose("Reusing ViewModel " + viewModel?.GetType()?.Name);
            }

            // The old state's exit hook runs after the new page is shown, and the new state's
            // entered hook runs last.
            if (previousState != null)
            {
                await previousState.StateExitedAsync();
            }

            await CurrentState.StateEnteredAsync();
        }

        private async Task Back(IApplicationState state, bool animate = true)
        {
            if (!await state.StateEnteringAsync())
            {
                return;
            }

            var previousState = CurrentState;
            CurrentState = state;

            Log.Verbose("Transitioning from " + previousState?.GetType()?.Name + " to " + CurrentState?.GetType()?.Name);

            // The leaving state's view model decides between PopModal and Back, mirroring how
            // NextState pushed it.
            if (previousState.CurrentViewModel.IsModal)
            {
                await _navigator.PopModal(animate);
            }
            else
            {
                await _navigator.Back(animate);
            }

            if (previousState != null)
            {
                // Only back navigation calls OnDisappearing on the leaving view model.
                previousState.CurrentViewModel.OnDisappearing();
                await previousState.StateExitedAsync();
            }

            await CurrentState.StateEnteredAsync();
        }

        /// <summary>
        /// Always builds a fresh view model and page and makes them the navigator's main page; the
        /// history is not touched here.
        /// </summary>
        protected async Task SetMainState(IApplicationState newState)
        {
            if (!await newState.StateEnteringAsync())
            {
                return;
            }

            var previousState = CurrentState;
            CurrentState = newState;

            IViewModel viewModel = _viewModelFactory.GetViewModelForState(newState);
            await newState.SettingViewModelAsync(viewModel);
            Page view = _viewFactory.GetViewForViewModel<Page>(viewModel);
            await newState.ViewModelSetAsync(viewModel);

            // OnAppearing is called before the page is handed to the navigator.
            viewModel?.OnAppearing();

            Log.Verbose("Setting main state " + CurrentState?.GetType()?.Name + " with ViewModel " + viewModel?.GetType()?.Name + " and View " + view?.GetType()?.Name);

            await _navigator.SetMainPage(view);

            if (previousState != null)
            {
                await previousState.StateExitedAsync();
            }

            await CurrentState.StateEnteredAsync();
        }

        /// <summary>
        /// Returns null when the container's instance is not an IApplicationState. SetContext runs
        /// before SetInitialData.
        /// </summary>
        protected IApplicationState GetStateInstance(Type state, object initialData = null)
        {
            var instance = _dependencyContainer.GetInstance(state) as IApplicationState;
            if (instance != null)
            {
                instance.SetContext(this);
                instance.SetInitialData(initialData);

                return instance;
            }

            return null;
        }

        /// <summary>
        /// Records a Raygun breadcrumb of the from and to state types. "From" falls back to the
        /// text "null" while "To" is stored as null. Any exception is logged at verbose level and
        /// swallowed so tracking never interrupts a transition.
        /// </summary>
        void TrackEvent(string name, Type from, Type to)
        {
            try
            {
                var breadcrumb = new RaygunBreadcrumb
                {
                    Message = "TrackEvent",
                    Level = RaygunBreadcrumbLevel.Error,
                    Category = "BaseStateMachine",
                    CustomData = new Dictionary<string, object>
                    {
                        { "From", from?.Name ?? "null" },
                        { "To", to?.Name }
                    }
                };

                RaygunClient.Current?.RecordBreadcrumb(breadcrumb);
            }
            catch (Exception ex)
            {
                Log.Verbose(ex.ToString());
            }
        }
    }
}
