/*
 * Shows the current vehicle's unassigned operation records grouped by duty date, split into a
 * claimed segment and an unclaimed segment. Each time the page appears, and each time the segment
 * is toggled, RefreshAsync fetches every record for the vehicle. It counts both groups for the
 * segment labels, keeps only the records of the selected segment, and buckets them into
 * DriveTimeSummary items keyed by the duty date from the rules service. Tapping a summary opens
 * the details view only in the unclaimed segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class UnassignedDriveTimeListViewModel : BaseViewModel, IViewModelFor<UnassignedDriveTimeListView>
    {
        #region Constants

        /// <summary>
        /// Only SEGMENT_CLAIMED picks claimed records in RefreshAsync, so any other SelectedSegment
        /// value lists unclaimed ones. Navigation, by contrast, happens only for exactly
        /// SEGMENT_UNCLAIMED.
        /// </summary>
        internal const int SEGMENT_UNCLAIMED = 0;
        internal const int SEGMENT_CLAIMED = 1;

        #endregion

        #region Construction

        private readonly IUnassignedDriveTimeService _unassignedDriveTimeService;
        private readonly IHosRulesService _hosRulesService;
        private readonly IVehicleContextService _vehicleContextService;

        public IEnumerable<DriveTimeSummary> DriveTimeDays
        {
            get => GetValue<IEnumerable<DriveTimeSummary>>();
            set => SetValue(value);
        }

        public int SelectedSegment
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public string ClaimedSegmentText
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string UnclaimedSegmentText
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// This value is derived from the vehicle context rather than stored, so nothing raises its
        /// change notice except the explicit call at the end of RefreshAsync.
        /// </summary>
        public bool IsAssetSelected => _vehicleContextService.CurrentVehicle != null;

        public ICommand SelectDriveTimeCommand { get; set; }

        public ICommand ToggleClaimedCommand { get; set; }

        public UnassignedDriveTimeListViewModel(
            IUnassignedDriveTimeService unassignedDriveTimeService,
            IHosRulesService hosRulesService,
            IVehicleContextService vehicleContextService
            )
        {
            _unassignedDriveTimeService = unassignedDriveTimeService;
            _hosRulesService = hosRulesService;
            _vehicleContextService = vehicleContextService;

            SelectDriveTimeCommand = new LoggingCommand<DriveTimeSummary>(NavigateToDriveTimeDate, "User selected drive time date", this);
            // The toggle command does not change SelectedSegment itself. It only reruns
            // RefreshAsync, which reads whatever SelectedSegment holds at that moment.
            ToggleClaimedCommand = new LoggingCommand(ToggleClaimed, "User toggled claimed status", this);

            // Until the first refresh finishes, both labels show the ellipsis where the count will
            // go.
            ClaimedSegmentText = string.Format(Strings.UnassignedDriveTime_Claimed, Strings.Ellipsis);
            UnclaimedSegmentText = string.Format(Strings.UnassignedDriveTime_Unclaimed, Strings.Ellipsis);

            IsLoading = true;
            Title = Strings.UncertifiedLogs_Title;
        }

        /// <summary>
        /// The list and both counts are rebuilt for the segment selected now.
        /// </summary>
        private async void ToggleClaimed()
        {
            await RefreshAsync();
        }

        private void NavigateToDriveTimeDate(DriveTimeSummary summary)
        {
            if (SelectedSegment == SEGMENT_UNCLAIMED)
            {
                // The details view model receives the group's records and its duty date through
                // InitAsync. The push is not awaited.
                Navigator.PushAsync<UnassignedDriveTimeDetailsViewModel>(vm => vm.InitAsync(summary.DriveTimes, summary.LogStartedOn));
            }
            else
            {
                // Groups in the claimed segment are view-only, so a tap there is only logged.
                Log.Info($"{nameof(UnassignedDriveTimeListViewModel)} | Operator tapped on already claimed drive time - ignoring");
            }
        }
        
        #endregion

        #region Lifecycle

        public override void OnAppearing()
        {
            base.OnAppearing();

            // No need to await - populate the list
            _ = RefreshAsync();
        }

        private async Task RefreshAsync()
        {
            // Records are fetched for the whole vehicle regardless of segment, so both label
            // counts come from this one fetch. CurrentVehicle is passed as is, even when null.
            IEnumerable<IUnassignedOperationRecord> driveTimes = await _unassignedDriveTimeService.GetUnassignedOperationRecords(_vehicleContextService.CurrentVehicle);
            var currentRuleSet = _hosRulesService.GetCurrentRuleSet();

            List<DriveTimeSummary> groupedTimes = new List<DriveTimeSummary>();

            // A null or empty result takes the else branch, which shows an empty list and zero for
            // both counts.
            if (driveTimes != null && driveTimes.Any())
            {
                // Any status other than Claimed counts as unclaimed. For example, records with
                // statuses Claimed, Unclaimed and a third value give claimed 1 and unclaimed 2,
                // and the unclaimed segment lists two records.
                List<IUnassignedOperationRecord> records = SelectedSegment == SEGMENT_CLAIMED ? driveTimes.Where(n => n.AssignmentStatus == Common.Enums.AssetOperationTimeAssignmentStatus.Claimed).ToList() : driveTimes.Where(n => n.AssignmentStatus != Common.Enums.AssetOperationTimeAssignmentStatus.Claimed).ToList();

                var claimedCount = driveTimes.Where(n => n.AssignmentStatus == Common.Enums.AssetOperationTimeAssignmentStatus.Claimed).ToList().Count;
                var unclaimedCount = driveTimes.Where(n => n.AssignmentStatus != Common.Enums.AssetOperationTimeAssignmentStatus.Claimed).ToList().Count;

                ClaimedSegmentText = string.Format(Strings.UnassignedDriveTime_Claimed, claimedCount);
                UnclaimedSegmentText = string.Format(Strings.UnassignedDriveTime_Unclaimed, unclaimedCount);

                foreach (IUnassignedOperationRecord driveTime in records)
                {
                    // Duty dates are awaited one record at a time, so groups appear in the order
                    // their date is first met in the fetched records.
                    DateTime date = await _hosRulesService.GetDutyDateAsync(driveTime.EventOccurredOn);
                    // The DateTime converts to a DateTimeOffset for the comparison. For example,
                    // records at 08:00 and 20:00 that map to the same duty date D end up in one
                    // summary with EntryCount 2.
                    var summary = groupedTimes?.FirstOrDefault(group => group.LogStartedOn == date);

                    if (summary == null)
                    {
                        // The summary name is the current vehicle's name, or null when no vehicle
                        // is selected.
                        summary = new DriveTimeSummary(date, _vehicleContextService.CurrentVehicle?.Name);
                        groupedTimes.Add(summary);
                    }

                    summary.DriveTimes.Add(driveTime);
                }

                // DriveTimeDays is replaced with the groups built by this refresh.
                DriveTimeDays = groupedTimes;
            }
            else
            {
                DriveTimeDays = groupedTimes;
                ClaimedSegmentText = string.Format(Strings.UnassignedDriveTime_Claimed, 0);
                UnclaimedSegmentText = string.Format(Strings.UnassignedDriveTime_Unclaimed, 0);
            }

            OnPropertyChanged(nameof(ClaimedSegmentText));
            OnPropertyChanged(nameof(UnclaimedSegmentText));

            // IsAssetSelected has no setter, so this call is the only point at which bindings
            // learn that the vehicle presence may have changed.
            OnPropertyChanged(nameof(IsAssetSelected));

            // IsLoading is only cleared at the end of a refresh that completes.
            IsLoading = false;
        }

        protected override void NavigateBack(object args)
        {
            Navigator.PopAsync();
        }
        #endregion

        #region Classes

        /// <summary>
        /// Holds the records of one duty date for the current vehicle. DriveTimes starts empty and
        /// RefreshAsync fills it.
        /// </summary>
        public class DriveTimeSummary
        {
            public DriveTimeSummary(DateTimeOffset logStart, string name)
            {
                LogStartedOn = logStart;
                DriveTimes = new List<IUnassignedOperationRecord>();
                Name = name;
            }

            public DateTimeOffset LogStartedOn { get; set; }
            /// <summary>
            /// The count is read from the list and falls back to 0 if DriveTimes has been set to
            /// null.
            /// </summary>
            public int EntryCount => DriveTimes?.Count ?? 0;
            public string Name { get; set; }

            public List<IUnassignedOperationRecord> DriveTimes { get; set; }
        }

        #endregion
    }
}
