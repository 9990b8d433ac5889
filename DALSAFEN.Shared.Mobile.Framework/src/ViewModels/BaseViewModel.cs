/*
 * Shared base for view models. It provides change notification for the loading flag and title, and
 * holds the navigator that the view factory assigns. It also has the lifecycle hooks called by the
 * state machine and the tab host, and a back command that raises an async event for subscribers.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Serilog;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Navigation;

namespace DALSAFEN.Shared.Mobile.Framework.ViewModels
{
    public abstract class BaseViewModel : NotifyPropertyChangedBase, IViewModel
    {
        private bool _isLoading;
        private string _title;
        /// <summary>
        /// NavigateBack raises this event and awaits its subscribers.
        /// </summary>
        public AsyncEvent<ViewModelEventArgs> OnNavigateBackRequested { get; set; }
        public ICommand NavigateBackCommand { get; set; }

        /// <summary>
        /// The state machine reads this to choose between modal and normal push and pop; subclasses
        /// override it to be shown modally.
        /// </summary>
        public virtual bool IsModal
        {
            get { return false; }
        }

        public bool IsLoading
        {
            get
            { 
                return _isLoading; 
            }
            set
            { 
                SetValue(ref _isLoading, value);
            }
        }

        public string Title
        {
            get
            { 
                return _title; 
            }
            set
            {
                SetValue(ref _title, value);
            }
        }

        public IViewModelNavigator Navigator { get; set; }

        public BaseViewModel()
        {
            NavigateBackCommand = new LoggingCommand(NavigateBack, "User tapped navigate back", this);
        }

        public virtual void OnFirstAppearing() { }

        public virtual void OnReappearing() { }

        public virtual void OnAppearing() { }

        public virtual void OnDisappearing() { }

        /// <summary>
        /// Passes the command parameter inside ViewModelEventArgs; with no subscribers the call
        /// completes at once. Because the method is async void, exceptions from subscribers do not
        /// reach the command's caller.
        /// </summary>
        protected virtual async void NavigateBack(object args)
        {
            await (OnNavigateBackRequested?.InvokeAsync(this, new ViewModelEventArgs(args)) ??
                Task.CompletedTask);
        }
    }
}
