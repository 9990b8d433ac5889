/*
 * Shows the driver's drive time assignments split into pending, claimed and rejected segments, and
 * opens a pending one for review. OnAppearing loads the whole list once from IDriveTimeService,
 * sets the pending filter, fills in the pending count label and marks the loaded assignments as
 * acknowledged. The FilteredAssignments getter re-applies the current Filter on every read and
 * wraps each match in an AssignmentSummary. ChangeFilterCommand swaps Filter according to
 * SelectedSegment and raises a change so the list re-reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    class DriveTimeAssignmentsListViewModel : BaseViewModel, IViewModelFor<DriveTimeAssignmentsListPage>
    {
        #region Constants

        /// <summary>
        /// These are the values SelectedSegment takes; ChangeFilter maps each one to one of the
        /// filters below.
        /// </summary>
        internal const int SEGMENT_PENDING = 0;
        internal const int SEGMENT_CLAIMED = 1;
        internal const int SEGMENT_REJECTED = 2;

        #endregion

        #region Static

        /// <summary>
        /// The filters split on ApprovedOn and RejectedOn: neither set is pending, only approval is
        /// claimed, only rejection is rejected. An assignment with both set matches none of them
        /// and is never listed.
        /// </summary>
        public static readonly Func<IDriveTimeAssignment, bool> PendingFilter = assignment =>
            !assignment.ApprovedOn.HasValue && !assignment.RejectedOn.HasValue;
        public static readonly Func<IDriveTimeAssignment, bool> ClaimedFilter = assignment =>
            assignment.ApprovedOn.HasValue && !assignment.RejectedOn.HasValue;
        public static readonly Func<IDriveTimeAssignment, bool> RejectedFilter = assignment =>
            !assignment.ApprovedOn.HasValue && assignment.RejectedOn.HasValue;

        #endregion

        #region Private Data

        private IDriveTimeService _driveTimeService;

        #endregion
        #region Public Data

        /// <summary>
        /// Null until OnAppearing loads it; FilteredAssignments reads it lazily.
        /// </summary>
        public IEnumerable<IDriveTimeAssignment> DriveTimeAssignments { get; set; }

        /// <summary>
        /// Must be non-null whenever DriveTimeAssignments is loaded and the list enumerates,
        /// because Where with a null predicate throws.
        /// </summary>
        public Func<IDriveTimeAssignment, bool> Filter { get; set; }

        public int SelectedSegment
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }
        public string PendingSegmentText
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public IEnumerable<AssignmentSummary> FilteredAssignments
        {
            get
            {
                // Built afresh on each read, so every get yields new AssignmentSummary objects. It
                // returns null while the list is not loaded.
                return DriveTimeAssignments?.Where(Filter)
                                           .Select(assignment => new AssignmentSummary(assignment));
            }
        }

        public ICommand SelectAssignmentCommand { get; set; }
        public ICommand ChangeFilterCommand { get; set; }

        #endregion

        #region Constructor

        public DriveTimeAssignmentsListViewModel(IDriveTimeService driveTimeService)
        {
            _driveTimeService = driveTimeService;

            SelectAssignmentCommand = new LoggingCommand<AssignmentSummary>(SelectAssignment, 
                "User selected a drive time assignment", this);
            ChangeFilterCommand = new LoggingCommand(ChangeFilter, 
                "User changed the filter", this);
            // The pending label shows an ellipsis in place of the count until OnAppearing supplies
            // the real number.
            PendingSegmentText = string.Format(Strings.DriveTimeAssignments_Pending, Strings.Ellipsis);

            // Start loading
            IsLoading = true;
        }

        #endregion

        #region Private Functions

        private void ChangeFilter()
        {
            // Any other segment value leaves Filter unchanged, though the list is still told to
            // re-read.
            switch (SelectedSegment)
            {
                case SEGMENT_PENDING:
                    Filter = PendingFilter;
                    break;
                case SEGMENT_CLAIMED:
                    Filter = ClaimedFilter;
                    break;
                case SEGMENT_REJECTED:
                    Filter = RejectedFilter;
                    break;
            }
            OnPropertyChanged(nameof(FilteredAssignments));
        }

        #endregion
        #region Public Functions

        /// <summary>
        /// As async void, the awaited loading finishes after the page appears, and its exceptions
        /// cannot be observed by the caller.
        /// </summary>
        public override async void OnAppearing()
        {
            base.OnAppearing();

            // Load the assignment list
            DriveTimeAssignments = await _driveTimeService.GetDriveTimeAssignmentsAsync();

            // And refresh the list
            Filter = PendingFilter;
            // The notification comes only after Filter is set, so the first enumeration never
            // meets a null filter.
            OnPropertyChanged(nameof(FilteredAssignments));

            UpdateSegmentLabels();

            // Then mark as acknowledged
            _driveTimeService.MarkAsAcknowledgedAsync(DriveTimeAssignments);

            // No longer loading
            IsLoading = false;
        }

        private void SelectAssignment(AssignmentSummary summary)
        {
            // Only pending assignments with a log start open details; tapping a claimed or
            // rejected one, or one without LogStartedOn, does nothing.
            if (summary?.Assignment?.LogStartedOn != null &&
                summary?.Assignment?.ApprovedOn == null &&
                summary?.Assignment?.RejectedOn == null)
            {
                Navigator
                    .PushAsync<DriveTimeAssignmentDetailsViewModel>(detailsVm =>
                    {
                        // The summary's LogStartedOn passes through the assignment's value, which
                        // was checked non-null above, so .Value cannot throw here.
                        detailsVm.InitReviewDriveTimeAssignment(summary.LogStartedOn.Value, summary.Assignment);
                    });
            }
        }
        
        private void UpdateSegmentLabels()
        {
            // Counts pending items on the full list whatever the active segment; with no list the
            // argument is null and formats as empty.
            PendingSegmentText = string.Format(Strings.DriveTimeAssignments_Pending,
                DriveTimeAssignments?.Count(PendingFilter).ToString());
        }

        #endregion

        #region Overrides

        protected override async void NavigateBack(object args)
        {
            await Navigator.PopAsync(this);
        }

        #endregion

        #region Helper Classes

        /// <summary>
        /// A row model for the list: it passes through the assignment's start and requester and
        /// counts its added entries once.
        /// </summary>
        public class AssignmentSummary
        {
            #region Data

            public DateTimeOffset? LogStartedOn => Assignment?.LogStartedOn;
            public String RequestedBy => Assignment?.RequestedBy;

            public int EntryCount { get; private set; }
            public IDriveTimeAssignment Assignment { get; set; }

            #endregion
            #region Constructor

            public AssignmentSummary(IDriveTimeAssignment assignment)
            {
                Assignment = assignment;

                // A null assignment or entry list gives 0. The count is fixed here and does not
                // follow later changes to AddedEntries.
                EntryCount = Assignment?.AddedEntries?.Count() ?? 0;
            }

            #endregion
        }

        #endregion
    }
}
