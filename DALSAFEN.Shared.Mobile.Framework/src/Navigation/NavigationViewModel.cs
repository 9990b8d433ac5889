/*
 * Keeps a stack of sub-views, and CurrentView shows the top one. A push gets a view model from the
 * factory, gives it this navigator and lets the caller initialize it. It then gets the view,
 * pushes it, raises a CurrentView change and calls OnAppearing. Close only raises OnClosed and
 * leaves the stack as it is.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Navigation
{
    public class NavigationViewModel 
        : BaseViewModel, ISubViewNavigation
    {
        #region Constructor
        public NavigationViewModel(IViewModelFactory container, IViewFactory viewFactory)
        {
            _viewModelFactory = container;
            _viewFactory = viewFactory;
        }
        #endregion
        #region ISubViewNavigation implementation
        public event EventHandler OnClosed;
        public View CurrentView
        {
            get
            {
                // An empty stack returns null instead of letting Peek throw.
                if (_items.Count > 0)
                    return _items.Peek();
                return null;
            }
        }
        private readonly Stack<View> _items = new Stack<View>();

        public virtual async Task SetRootAsync<T>(Action<T> initialize = null) where T : BaseSubViewModel
        {
            // After the clear, the pushed view is the only entry, and the push raises the
            // CurrentView change.
            _items.Clear();
            await PushAsync(initialize);
        }

        public virtual void PopAll()
        {
            // Stops at one entry, so the root view stays; on an empty stack nothing is removed.
            while (_items.Count > 1)
            {
                _items.Pop();
            }

            OnPropertyChanged(nameof(CurrentView));
        }

        public virtual void Pop()
        {
            // Stack.Pop throws InvalidOperationException when the stack is empty.
            _items.Pop();
            OnPropertyChanged(nameof(CurrentView));
        }

        public virtual async Task PushAsync<T>(Action<T> initialize = null) where T : BaseSubViewModel
        {
            T newViewModel = _viewModelFactory.GetViewModel<T>();
            newViewModel.SubViewNavigator = this;
            // The initializer runs before the view factory gets the view model.
            initialize?.Invoke(newViewModel);

            View newView = _viewFactory.GetViewForViewModel<View>(newViewModel);
            _items.Push(newView);
            OnPropertyChanged(nameof(CurrentView));
            newViewModel.OnAppearing();
        }

        public async Task<TResult> PushWithResultAsync<TViewModel, TResult>(
            Action<TViewModel> initalize = null)
            where TViewModel : BaseSubViewModel, IViewModelWithResult<TResult>
        {
            var result = Task.FromResult(default(TResult));

            await PushAsync((TViewModel newViewModel) =>
            {
                initalize?.Invoke(newViewModel);
                // The task is captured here because PushAsync creates the view model itself. The
                // final await runs after the push, so the caller resumes when this task completes,
                // not when the view appears.
                result = newViewModel.GetResult;
            });

            return await result;
        }

        public virtual Task Close()
        {
            OnClosed?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }
        #endregion

        #region Fields
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IViewFactory _viewFactory;
        #endregion
    }
}
