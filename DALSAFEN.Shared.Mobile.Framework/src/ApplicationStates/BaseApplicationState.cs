/*
 * Defines the contract an application state follows inside a state machine, and a base class whose
 * members default to no-ops, true, or completed tasks. A state gets its machine through SetContext
 * and optional start data through SetInitialData. While a view model is being set, the base
 * subscribes to that view model's back request. On such a request it asks CanNavigateBack and, if
 * the answer is true, tells the machine to return to the previous state.
 */
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Shared.Mobile.Framework.ApplicationStates
{
    public interface IApplicationState
    {
        void SetContext(IStateMachine stateMachine);
        void SetInitialData(object data = null);
        void OnAppResumed();

        IViewModel CurrentViewModel { get; set; }
        bool CanSaveInNavigateHistory { get; }

        Task<bool> CanNavigateBack();
        Task<bool> StateEnteringAsync();
        Task StateEnteredAsync();
        Task StateExitedAsync();
        Task SettingViewModelAsync(IViewModel viewModel);
        Task ViewModelSetAsync(IViewModel viewModel);
    }

    public abstract class BaseApplicationState : IApplicationState
    {
        /// <summary>
        /// Set only by SetContext. OnNavigateBackRequested calls through it, so SetContext must run
        /// before any back request reaches this state.
        /// </summary>
        protected IStateMachine StateContext;
        protected object InitialData { get; private set; }

        public IViewModel CurrentViewModel { get; set; }
        /// <summary>
        /// Stays true unless a subclass overrides it.
        /// </summary>
        public virtual bool CanSaveInNavigateHistory => true;

        public void SetContext(IStateMachine stateMachine)
        {
            StateContext = stateMachine;
        }

        public void SetInitialData(object data)
        {
            InitialData = data;
        }

        public virtual Task<bool> StateEnteringAsync()
        {
            return Task.FromResult(true);
        }

        public virtual Task StateEnteredAsync()
        {
            return Task.CompletedTask;
        }

        public virtual Task StateExitedAsync()
        {
            return Task.CompletedTask;
        }

        public virtual Task SettingViewModelAsync(IViewModel viewModel)
        {
            // Overrides must call this base method to keep back requests handled. Each call adds
            // one more handler to the given view model.
            viewModel.OnNavigateBackRequested += OnNavigateBackRequested;

            return Task.CompletedTask;
        }

        public virtual Task<bool> CanNavigateBack()
        {
            return Task.FromResult(true);
        }

        public virtual Task ViewModelSetAsync(IViewModel viewModel)
        {
            return Task.CompletedTask;
        }

        protected virtual async Task OnNavigateBackRequested(object sender, ViewModelEventArgs args)
        {
            // Subclasses override CanNavigateBack to refuse; on false the machine is not asked to
            // move.
            if (await CanNavigateBack())
            {
                await StateContext.TransitionToPreviousAsync(true);
            }
        }

        public virtual void OnAppResumed()
        {

        }
    }
}
