/*
 * Tracks pending vehicle and trailer post-trip inspections next to the base class's counts of
 * uncertified logs, edit requests and drive-time assignments. OnAppearing starts two inspection
 * queries that are not awaited; each one sets its pending flag and then clears its refreshing
 * flag. After every property change, OnPropertyChanged checks whether nothing is pending, no
 * refresh is running and the user has left the page, and if so navigates back once. The view
 * methods move the state machine to pass-through states for each list page.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.States;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class UnfinishedItemsViewModel : BaseApprovalsTabViewModel, IViewModelFor<UnfinishedItemsView>
    {
        /// <summary>
        /// Auto-close requires this flag, so the page cannot dismiss itself on its first display
        /// before the user has started an inspection or left the page.
        /// </summary>
        private bool _hasNavigatedAway;
        /// <summary>
        /// The flag is set before NavigateBackCommand runs, so the property changes raised during
        /// navigation cannot trigger a second close. Each appearance resets it.
        /// </summary>
        private bool _completed;

        public bool IsVehicleInspectionPending
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool IsTrailerInspectionPending
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool VehicleInspectionIsRefreshing
        {
            get => GetValue<bool>();
            // Setting this also raises the change notice for RefreshInProgress, which depends on
            // it.
            set => SetValue(value, nameof(VehicleInspectionIsRefreshing), nameof(RefreshInProgress));
        }

        public bool TrailerInspectionIsRefreshing
        {
            get => GetValue<bool>();
            set => SetValue(value, nameof(TrailerInspectionIsRefreshing), nameof(RefreshInProgress));
        }

        /// <summary>
        /// RequestAreRefreshing comes from the base class, and its changes are forwarded in
        /// OnPropertyChanged.
        /// </summary>
        public bool RefreshInProgress => RequestAreRefreshing || VehicleInspectionIsRefreshing || TrailerInspectionIsRefreshing;

        private readonly IInspectionService _inspectionService;
        private readonly IPlatformServices _platformServices;

        public ICommand StartVehicleInspectionCommand { get; set; }
        public ICommand StartTrailerInspectionCommand { get; set; }

        public UnfinishedItemsViewModel(
            IPendingRequestsContext pendingRequestsContext,
            IStateMachine stateMachine,
            IInspectionService inspectionService,
            IPlatformServices platformServices
            ) : base(
                pendingRequestsContext,
                stateMachine
                )
        {
            _inspectionService = inspectionService;
            _platformServices = platformServices;

            StartVehicleInspectionCommand = new LoggingCommand(StartVehicleInspection, "Requested vehicle inspection", this);
            StartTrailerInspectionCommand = new LoggingCommand(StartTrailerInspection, "Requested trailer inspection", this);
        }

        #region Commands

        /// <summary>
        /// The flag is set only after the inspection start completes, and the pending state is
        /// queried again afterwards.
        /// </summary>
        private async void StartVehicleInspection()
        {
            await _inspectionService.StartVehiclePostTripInspectionAsync();
            _hasNavigatedAway = true;
            RefreshInspections();
        }

        private async void StartTrailerInspection()
        {
            await _inspectionService.StartTrailerPostTripInspectionAsync();
            _hasNavigatedAway = true;
            RefreshInspections();
        }

        protected override void NavigateBack(object args)
        {
            _platformServices.BeginInvokeOnMainThread(() =>
            {
                _stateMachine.TransitionToRootMenuAsync();
            });
            // OnDisappearing is called directly so _hasNavigatedAway is set even before the page
            // is actually removed.
            OnDisappearing();
        }

        #endregion

        #region Lifecycle

        public override void OnAppearing()
        {
            // While the vehicle query is still outstanding, an appearance skips both
            // base.OnAppearing and a new refresh. The trailer flag is not checked here.
            if (!VehicleInspectionIsRefreshing)
            {
                base.OnAppearing();

                _completed = false;
                RefreshInspections();
            }
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _hasNavigatedAway = true;
        }

        #endregion

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // For example, with both inspections not pending, all three counts at 0,
            // _hasNavigatedAway true, no refresh running and _completed false, the page navigates
            // back. The check runs on every property change, including those raised from the query
            // continuations.
            if (!IsVehicleInspectionPending && !IsTrailerInspectionPending && UncertifiedLogsCount == 0 && EditRequestCount == 0 && DriveTimeAssignmentsCount == 0 && _hasNavigatedAway && !RefreshInProgress && !_completed)
            {
                _completed = true;
                NavigateBackCommand.Execute(null);
            }

            if (propertyName == nameof(RequestAreRefreshing))
            {
                OnPropertyChanged(nameof(RefreshInProgress));
            }
        }

        private void RefreshInspections()
        {
            VehicleInspectionIsRefreshing = true;

            // A faulted or cancelled query keeps the previous pending value but still clears the
            // refreshing flag, which lets the auto-close check run.
            _inspectionService.GetIsVehicleInspectionPendingAsync().ContinueWith(task =>
            {
                if (task != null && task.IsCompletedSuccessfully)
                {
                    IsVehicleInspectionPending = task.Result;
                }

                VehicleInspectionIsRefreshing = false;
            });

            // Both queries start at once and neither is awaited, so they can finish in either
            // order.
            TrailerInspectionIsRefreshing = true;

            _inspectionService.GetIsTrailerInspectionPendingAsync().ContinueWith(task =>
            {
                if (task != null && task.IsCompletedSuccessfully)
                {
                    IsTrailerInspectionPending = task.Result;
                }

                TrailerInspectionIsRefreshing = false;
            });
        }

        protected override void ViewUncertifiedLogs()
        {
            // The state transition is started and not awaited.
            _ = _stateMachine.TransitionToAsync<PassThroughState<UncertifiedLogsListViewModel>>();
        }

        protected override void ViewPendingDriveTimeAssignments()
        {
            _ = _stateMachine.TransitionToAsync<PassThroughState<DriveTimeAssignmentsListViewModel>>();
        }

        protected override void ViewPendingEditRequests()
        {
            _ = _stateMachine.TransitionToAsync<PassThroughState<EditRequestsViewModel>>();
        }
    }
}
