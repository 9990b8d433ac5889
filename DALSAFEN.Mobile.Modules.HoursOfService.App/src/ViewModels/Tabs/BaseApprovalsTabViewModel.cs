/*
 * Drives an approvals screen that shows four pending-request counts and opens the matching list
 * for each one. The counts are read straight from the shared pending-requests context. While the
 * screen is visible, the context's property-change notices are raised again here so that bindings
 * refresh. IsActive switches the context's auto refresh on and off. Going back raises
 * HomeMenuPressed when the view model has been added as a tab, and otherwise asks the state
 * machine to return to the root menu.
 */
using System;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs
{
    internal class BaseApprovalsTabViewModel : BaseViewModel, IAssignmentCounts, ITabViewModel
    {
        #region Events
        /// <summary>
        /// A WeakEventManager holds HomeMenuPressed subscribers weakly, so this view model does not
        /// keep them alive.
        /// </summary>
        readonly WeakEventManager _homeMenuPressedEventManager = new WeakEventManager();
        public event EventHandler HomeMenuPressed
        {
            add { _homeMenuPressedEventManager?.AddEventHandler(value); }
            remove { _homeMenuPressedEventManager?.RemoveEventHandler(value); }
        }
        #endregion Events
        #region Fields
        /// <summary>
        /// TabAdded sets this and TabRemoved clears it; NavigateBack reads it to choose between
        /// raising HomeMenuPressed and going to the root menu.
        /// </summary>
        bool _isTab = false;
        protected readonly IStateMachine _stateMachine;
        protected readonly IPendingRequestsContext _pendingRequestsContext;
        #endregion Fields

        #region Properties
        /// <summary>
        /// The counts are not stored here; each read goes to the context, and change notices reach
        /// bindings through ForwardPendingRequestPropertyChange under the same property names.
        /// </summary>
        public int UncertifiedLogsCount => _pendingRequestsContext.UncertifiedLogsCount;
        public int EditRequestCount => _pendingRequestsContext.EditRequestCount;
        public int DriveTimeAssignmentsCount => _pendingRequestsContext.DriveTimeAssignmentsCount;
        public int UnassignedDriveTimeCount => _pendingRequestsContext.UnassignedDriveTimeCount;

        public bool RequestAreRefreshing
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }
        public bool IsActive
        {
            get => GetValue<bool>();
            set
            {
                SetValue(value);
                // Activating the view model turns on the context's auto refresh, and deactivating
                // it turns auto refresh off.
                _pendingRequestsContext.EnableAutoRefresh = value;
            }
        }
        #endregion Properties

        #region Commands
        public ICommand ViewUncertifiedLogsCommand { get; set; }
        public ICommand ViewEditRequestsCommand { get; set; }
        public ICommand ViewDriveTimeAssignmentCommand { get; set; }
        public ICommand ViewUnassignedDriveTimeCommand { get; set; }
        #endregion Commands
        public BaseApprovalsTabViewModel(IPendingRequestsContext pendingRequestsContext, IStateMachine stateMachine)
        {
            _pendingRequestsContext = pendingRequestsContext;
            _stateMachine = stateMachine;

            // Each command wraps its navigation method in a LoggingCommand, together with a
            // message describing the user's action.
            ViewUncertifiedLogsCommand = new LoggingCommand(ViewUncertifiedLogs, "User requested uncertified logs", this);
            ViewEditRequestsCommand = new LoggingCommand(ViewPendingEditRequests, "User requested pending edit requests", this);
            ViewDriveTimeAssignmentCommand = new LoggingCommand(ViewPendingDriveTimeAssignments, "User requested pending drive time assignments", this);
            ViewUnassignedDriveTimeCommand = new LoggingCommand(ViewUnclaimedDriveTimeAssignments, "User requested unassigned drive time", this);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // The handler is attached only while the screen is visible; OnDisappearing removes the
            // same handler.
            _pendingRequestsContext.PropertyChanged += ForwardPendingRequestPropertyChange;
            RequestAreRefreshing = true;
            // ContinueWith runs whether the refresh completes or faults, so the refreshing flag is
            // cleared in either case.
            _pendingRequestsContext.RefreshCountsAsync().ContinueWith(t => RequestAreRefreshing = false);
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _pendingRequestsContext.PropertyChanged -= ForwardPendingRequestPropertyChange;
        }

        protected virtual async void ViewUncertifiedLogs()
        {
            await Navigator.PushAsync<UncertifiedLogsListViewModel>();
        }

        protected virtual async void ViewPendingEditRequests()
        {
            await Navigator.PushAsync<EditRequestsViewModel>();
        }

        protected virtual async void ViewPendingDriveTimeAssignments()
        {
            await Navigator.PushAsync<DriveTimeAssignmentsListViewModel>();
        }

        private async void ViewUnclaimedDriveTimeAssignments()
        {
            await Navigator.PushAsync<UnassignedDriveTimeListViewModel>();
        }

        protected override void NavigateBack(object args)
        {
            // The HomeMenuPressed event is raised by name through the weak event manager. The
            // state machine's transition in the other branch is started without being awaited.
            if (_isTab)
            {
                _homeMenuPressedEventManager?.HandleEvent(this, new EventArgs(), "HomeMenuPressed");
            }
            else
            {
                _stateMachine.TransitionToRootMenuAsync();
            }

        }

        void ForwardPendingRequestPropertyChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The property name is passed through unchanged, so a count property here notifies its
            // bindings only because it has the same name as the context's member.
            OnPropertyChanged(e.PropertyName);
        }

        public void TabAdded()
        {
            _isTab = true;
        }

        public void TabRemoved()
        {
            _isTab = false;
        }
    }
}
