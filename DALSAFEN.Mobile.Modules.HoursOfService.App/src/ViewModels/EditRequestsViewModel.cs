/*
 * Lists driver log edit requests split into pending, approved and rejected segments, showing only
 * the segment chosen by StatusFilter. Refresh loads every request from the edit request service,
 * re-filters, rewrites the segment labels with per-status counts, then marks each
 * still-unacknowledged request in the visible segment as acknowledged. Refresh runs on the first
 * OnAppearing and again on the first appearance after RequestSelected opens a pending request for
 * review. The _shouldRefresh and _refreshInProgress flags are shared between these paths to decide
 * when a reload happens and to block overlapping ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Enums;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Navigation;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class EditRequestsViewModel : BaseViewModel, IViewModelFor<EditRequestsPage>
    {
        public string PendingSegmentText { get => GetValue<string>(); set { SetValue(value); } }
        public string ApprovedSegmentText { get => GetValue<string>(); set { SetValue(value); } }
        public string RejectedSegmentText { get => GetValue<string>(); set { SetValue(value); } }

        /// <summary>
        /// Every assignment re-filters at once, including the one in the constructor, where
        /// UnfilteredRequests is still null and FilteredRequests therefore becomes null.
        /// </summary>
        public EditRequestStatus StatusFilter { get => GetValue<EditRequestStatus>(); set { SetValue(value); RefreshFilteredRequests(); } }
        public IEnumerable<IDriverLogEditRequestGroup> FilteredRequests { get => GetValue<IEnumerable<IDriverLogEditRequestGroup>>(); set { SetValue(value); } }
        public IEnumerable<IDriverLogEditRequestGroup> UnfilteredRequests { get; set; } // note: don't use SetValue/GetValue for this

        public ICommand RefreshCommand { get; set; }
        public ICommand RequestSelectedCommand { get; set; }

        private readonly IDriverLogEditRequestService _editRequestService;

        public EditRequestsViewModel(IDriverLogEditRequestService editRequestService)
        {
            _editRequestService = editRequestService;

            RefreshCommand = new Command(Refresh);
            RequestSelectedCommand = new LoggingCommand<IDriverLogEditRequestGroup>(RequestSelected, "User tapped on a request", this);
            // Until the first Refresh completes, each label shows the ellipsis where its count
            // will go.
            PendingSegmentText = string.Format(Strings.EditRequest_Pending_SegmentLabel, Strings.Ellipsis);
            ApprovedSegmentText = string.Format(Strings.EditRequest_Approved_SegmentLabel, Strings.Ellipsis);
            RejectedSegmentText = string.Format(Strings.EditRequest_Rejected_SegmentLabel, Strings.Ellipsis);
            StatusFilter = EditRequestStatus.Pending;
            IsLoading = true;
        }

        bool _shouldRefresh = true;   // default to initial value of true so refresh will happen when Approvals tab initializes
        public override void OnAppearing()
        {
            // True only before the first appearance and after a pending request was opened, so
            // returning from other pages does not reload.
            if (_shouldRefresh)
            {
                Refresh();
                _shouldRefresh = false;
            }
        }

        // note: refresh may be triggered by initialization and by a user gesture - don't allow the re-entrancy
        bool _refreshInProgress;

        /// <summary>
        /// async void, so exceptions from the service are not observed by any caller. If a call
        /// throws, _refreshInProgress and IsLoading are still cleared so later refreshes can run.
        /// </summary>
        private async void Refresh()
        {
            // A second trigger while a load is running is dropped, not queued.
            if (_refreshInProgress) return;
            _refreshInProgress = true; 
            try
            {
                IsLoading = true;

                UnfilteredRequests = await _editRequestService.GetAllEditRequestsAsync(true);
                RefreshFilteredRequests();

                UpdateSegmentLabels();

                // Mark "read" those requests that haven't been acknowledged
                foreach (var outstandingRequest in FilteredRequests ?? Enumerable.Empty<IDriverLogEditRequestGroup>())
                {
                    // Only requests in the current segment are checked, which is Pending unless
                    // the user switched before loading finished; each acknowledgement is awaited
                    // in turn.
                    if (outstandingRequest.AcknowledgedOn == null)
                    {
                        await _editRequestService.MarkAsAcknowledged(outstandingRequest);
                    }
                }
            }
            finally
            {
                IsLoading = false;
                _refreshInProgress = false;
            }
        }

        private void UpdateSegmentLabels()
        {
            // Counts run over the unfiltered list, so every segment shows its own total whatever
            // the filter; e.g. one approved and two undecided requests give Approved 1, Rejected
            // 0, Pending 2.
            ApprovedSegmentText = string.Format(Strings.EditRequest_Approved_SegmentLabel, UnfilteredRequests?.Count(req => RequestToStatus(req) == EditRequestStatus.Approved).ToString());
            RejectedSegmentText = string.Format(Strings.EditRequest_Rejected_SegmentLabel, UnfilteredRequests?.Count(req => RequestToStatus(req) == EditRequestStatus.Rejected).ToString());
            PendingSegmentText = string.Format(Strings.EditRequest_Pending_SegmentLabel, UnfilteredRequests?.Count(req => RequestToStatus(req) == EditRequestStatus.Pending).ToString());
        }

        private async void RequestSelected(IDriverLogEditRequestGroup editRequestGroup)
        {
            // Approved and rejected requests, and pending ones without LogStartedOn, do nothing
            // when tapped.
            if (RequestToStatus(editRequestGroup) == EditRequestStatus.Pending)
            {
                if (editRequestGroup.LogStartedOn.HasValue)
                {
                    // Set before pushing so that coming back to this page reloads the list and
                    // counts.
                    _shouldRefresh = true;
                    await Navigator.PushAsync<EditRequestsItemViewModel>(vm => 
                    {
                        // Only the date part of LogStartedOn is passed, with the group itself.
                        vm.InitReviewEditRequest(editRequestGroup.LogStartedOn.Value.Date, editRequestGroup);
                    }, animated: true);
                }
            }
        }

        private EditRequestStatus RequestToStatus(IDriverLogEditRequestGroup request)
        {
            // Approval is checked first, so a request with both dates counts as Approved; one with
            // neither is Pending.
            if (request.ApprovedOn.HasValue) return EditRequestStatus.Approved;
            if (request.RejectedOn.HasValue) return EditRequestStatus.Rejected;
            return EditRequestStatus.Pending;
        }

        // internal for access from unit tests
        internal void RefreshFilteredRequests()
        {
            // ToArray takes a snapshot so the predicate is not rerun on each enumeration; the
            // result is null when no requests have been loaded.
            FilteredRequests = UnfilteredRequests?.Where(req => StatusFilter == RequestToStatus(req))?.ToArray();
        }
    }
}
