/*
 * Lets the operator review unassigned drive-time records and claim them into the driver log.
 * InitAsync turns each record into a PendingDriveTimeEntry, finds the first and last affected duty
 * days, and loads the existing log entries for every day between them. RefreshAssignmentPreview
 * then merges the pending records over those entries and shows the current day's added and deleted
 * entries. DeselectEntry drops one record and may reload the range. ClaimSelectedDriveTime hands a
 * claim step to certification of the affected days, then shows an alert or leaves the page.
 * _firstAffectedDay and _lastAffectedDay drive the preview, day navigation and certification, so
 * InitAsync has to run before the other steps.
 */
#nullable enable
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class UnassignedDriveTimeDetailsViewModel : BaseEditLogWithDiffViewModel, IViewModelFor<UnassignedDriveTimeDetailsView>
    {
        /// <summary>
        /// InitAsync appends to this list and DeselectEntry removes from it; each item's Source is
        /// the record that is merged into the preview and sent when claiming.
        /// </summary>
        private List<PendingDriveTimeEntry> _pendingDriveTimes = new List<PendingDriveTimeEntry>();
        /// <summary>
        /// Holds the existing log entries of every day from _firstAffectedDay to _lastAffectedDay,
        /// gathered by InitAsync; the preview merges the pending records over this whole set, not
        /// just the shown day.
        /// </summary>
        private IEnumerable<IDriverLogEntry>? _allExistingEntries;

        /// <summary>
        /// MinValue here makes PreviousDatesToReviewExist and NextDatesToReviewExist return false
        /// until InitAsync sets real duty days.
        /// </summary>
        private DateTimeOffset _firstAffectedDay = DateTimeOffset.MinValue;
        private DateTimeOffset _lastAffectedDay = DateTimeOffset.MinValue;

        private readonly IMotorCarrierVehicleListService _motorCarrierVehicleListService;

        private readonly IUnassignedDriveTimeService _unassignedDriveTimeService;

        public override bool CreateNewEntryForEdits => false;

        public LoggingCommand<IDriverLogEntry> DeselectCommand { get; set; }

        public ICommand ClaimSelectedCommand { get; set; }

        public UnassignedDriveTimeDetailsViewModel(IDriverLogService driverLogService,
            IPopUpService popUpService,
            IHosRulesService hosRulesService,
            INetworkAccessAccessor networkAccessAccessor,
            IDutyExemptionService exemptionService,
            IDriverLogEditRequestService editRequestService,
            IDriveTimeService driveTimeService,
            IViolationsService violationsService,
            IDutyDayService dutyDayService,
            ICertificationService certificationService,
            IOperatorEditService operatorEditService,
            IMapper mapper,
            IMotorCarrierVehicleListService motorCarrierVehicleListService,
            IUnassignedDriveTimeService unassignedDriveTimeService,
            IDriverLogEditService driverLogEditService) :
            base(driverLogService: driverLogService,
                popUpService: popUpService,
                hosRulesService: hosRulesService,
                networkAccessAccessor: networkAccessAccessor,
                exemptionService: exemptionService,
                editRequestService: editRequestService,
                driveTimeService: driveTimeService,
                violationsService: violationsService,
                dutyDayService: dutyDayService,
                certificationService: certificationService,
                operatorEditService: operatorEditService,
                driverLogEditService: driverLogEditService,
                mapper: mapper)
        {
            _motorCarrierVehicleListService = motorCarrierVehicleListService;
            _unassignedDriveTimeService = unassignedDriveTimeService;

            DeselectCommand = new LoggingCommand<IDriverLogEntry>(DeselectEntry, "User removed entry from unassigned drive time", this);
            ClaimSelectedCommand = new LoggingCommand(ClaimSelectedDriveTime, "User attempted to claim selected drive time", this);

            // Turns off the base class's options to delete an entry or change its status, location
            // or time in add/edit.
            AllowOperatorToDeleteEntryOnAddEdit = false;
            AllowOperatorToSelectDrivingStatusOnAddEdit = false;
            AllowOperatorToSelectLocationOnAddEdit = false;
            AllowOperatorToSelectTimeOnAddEdit = false;
        }

        /// <summary>
        /// The entry is matched by time, asset and event type rather than by EntryId, both in
        /// AddedEntries and in the pending list.
        /// </summary>
        private async void DeselectEntry(IDriverLogEntry entry)
        {
            var toRemove = AddedEntries.FirstOrDefault(added => EquivalentTo(added, entry));
            var pendingEntry = GetPendingSource(entry);
            if (toRemove != null)
            {
                AddedEntries.Remove(toRemove);
            }
            if (pendingEntry != null)
            {
                _pendingDriveTimes.Remove(pendingEntry);
                // When all pending records fall on a single duty day, the affected range cannot
                // shrink, so no reload is needed.
                if (pendingEntry?.Source != null && _firstAffectedDay != _lastAffectedDay)
                {
                    var firstAffectedDateOfPending = await _hosRulesService.GetDutyDayStartForEvent(pendingEntry.Source.EventOccurredOn);
                    var lastAffectedDateOfPending = await _hosRulesService.GetDutyDayStartForEvent(pendingEntry.Source.EventEndedOn);
                    // A removed record that crossed a duty-day boundary may have been the one that
                    // set the first or last affected day. Reloading the remaining records
                    // recomputes the range and the existing entries for it.
                    if (firstAffectedDateOfPending != lastAffectedDateOfPending)
                    {
                        // InitAsync adds to _pendingDriveTimes without clearing it, so the list is
                        // cleared here before the entries still pending are loaded again.
                        var remaining = _pendingDriveTimes.Select(pending => pending.Source).ToArray();
                        _pendingDriveTimes.Clear();
                        await InitAsync(remaining, CurrentDate);
                    }
                }
            }
            // The preview is rebuilt either way, because the merge result changes whenever a
            // pending record is removed.
            RefreshAssignmentPreview();
        }

        private PendingDriveTimeEntry? GetPendingSource(IDriverLogEntry entry)
        {
            return _pendingDriveTimes.FirstOrDefault(pending => EquivalentTo(pending, entry));
        }

        /// <summary>
        /// A null on either side never matches, and EntryId is ignored, so two entries with the
        /// same start, asset and event type count as the same one.
        /// </summary>
        private bool EquivalentTo(IDriverLogEntry? a, IDriverLogEntry? b)
        {
            return a != null &&
                b != null &&
                a.EventOccurredOn == b.EventOccurredOn &&
                a.AssetId == b.AssetId &&
                a.EventType == b.EventType;
        }


        /// <summary>
        /// Set only by ClaimBeforeCertifyCallback. It stays null when no claim request returned
        /// during this attempt, which is how a declined certification is told apart from a failed
        /// claim.
        /// </summary>
        private OfficeRequestUploadResult? _lastClaimAttempt;
        private async void ClaimSelectedDriveTime()
        {
            _lastClaimAttempt = null;

            // The claim step is passed to certification as its beforeCertifying callback; a true
            // result means the claim and certification both went through.
            var isDoneClaiming = await CertifyAffectedDatesAsync(ClaimBeforeCertifyCallback);
            if (!isDoneClaiming)
            {
                if (_lastClaimAttempt != null)
                {
                    // Conflicts are checked first, so a result with conflicts always gets the
                    // conflict message, even if it also reports a failed upload.
                    if (_lastClaimAttempt?.HadConflicts ?? false)
                    {
                        await _popUpService.DisplayAlert(Strings.UnassignedDriveTime_Popup_Title,
                                                         Strings.UnassignedDriveTime_Popup_ConflictMessage,
                                                         Strings.UnassignedDriveTime_Popup_Button_OK);
                    }
                    else if (_lastClaimAttempt?.UploadSuccessful == false)
                    {
                        await _popUpService.DisplayAlert(Strings.UnassignedDriveTime_Popup_Title,
                                                         Strings.UnassignedDriveTime_Popup_Message,
                                                         Strings.UnassignedDriveTime_Popup_Button_OK);
                    }
                }
                else
                {
                    Log.Verbose("Operator declined to certify unassigned drive time, showing no pop up messages");
                }

                return;
            }

            // Leaves the page only after a completed claim; the pop is not awaited.
            Navigator?.PopAsync(this, true);
        }


        /// <summary>
        /// Returns true only when the claim service reports a successful upload; a null result
        /// counts as failure. An empty pending list is not sent, and in that case _lastClaimAttempt
        /// stays null.
        /// </summary>
        private async Task<bool> ClaimBeforeCertifyCallback()
        {
            var claimed = _pendingDriveTimes?.Select(pending => pending.Source);

            if (claimed != null && claimed.Any())
            {
                _lastClaimAttempt = await _unassignedDriveTimeService.ClaimUnassignedDriveTime(claimed);
                return _lastClaimAttempt?.UploadSuccessful ?? false;
            }

            Log.Info("UnassignedDriveTimeDetailsViewModel | Operator tried to accept 0 drive times");
            return false;
        }

        /// <summary>
        /// Appends to _pendingDriveTimes without clearing it, except in the empty-input case below.
        /// It also rewrites each record's AssetName and LocationDescription in place, so Source
        /// carries those changes.
        /// </summary>
        public async Task InitAsync(IEnumerable<IUnassignedOperationRecord> entries, DateTimeOffset date)
        {
            Init(date);

            // The fleet list only fills in missing asset names; a record whose AssetId has no
            // match keeps a null name.
            var allowableVehicles = await _motorCarrierVehicleListService.GetCurrentMotorCarrierFleetAsync();
            foreach (var entry in entries ?? Enumerable.Empty<IUnassignedOperationRecord>())
            {
                if (entry.AssetName is null)
                    entry.AssetName = allowableVehicles?.FirstOrDefault(asset => asset.Id == entry.AssetId)?.Name;

                // Running this again on records that were already shortened leaves them unchanged,
                // because a "B, C" result has fewer than three commas.
                entry.LocationDescription = ParseAddress(entry.LocationDescription);

                var pendingEntry = new PendingDriveTimeEntry
                {
                    AssetId = entry.AssetId,
                    AssetName = entry.AssetName,
                    EntryId = Guid.NewGuid(),
                    EventOccurredOn = entry.EventOccurredOn,
                    Status = entry.OperatorDutyStatus,
                    RecordOrigin = HosRecordOrigin.FromUnidentifiedOperator,
                    LocationDescription = entry.LocationDescription,
                    LocationDescriptionSource = HosLocationDescriptionSource.GenerateFromLatLon,
                    EngineOdometer = entry.EngineOdometer,
                    DerivedOdometer = entry.DerivedOdometer,
                    Source = entry
                };
                Log.Info($"IS-30032 - Loading unassigned drive time: Id: {entry.Id} | {pendingEntry.EntryId}");
                _pendingDriveTimes.Add(pendingEntry);
            }


            // The range runs from the earliest start to the latest end of all records. Each end is
            // moved to the start of its duty day by the HOS rules, so the range may reach a day
            // before or after the raw times.
            if (entries?.Any() == true)
            {
                var start = entries?.Min(driveTime => driveTime.EventOccurredOn) ?? DateTimeOffset.MinValue;
                var end = entries?.Max(driveTime => driveTime.EventEndedOn) ?? DateTimeOffset.MaxValue;

                _firstAffectedDay = await _hosRulesService.GetDutyDayStartForEvent(start);
                _lastAffectedDay = await _hosRulesService.GetDutyDayStartForEvent(end);
            }
            else
            {
                // With no records, the range collapses to the given date. Pending entries left
                // from an earlier call are dropped, so the preview stops showing them.
                _firstAffectedDay = date;
                _lastAffectedDay = date;
                _pendingDriveTimes?.Clear();
            }

            OnPropertyChanged(nameof(AllowNextButton));

            var allExistingEntries = new List<IDriverLogEntry>();
            allExistingEntries.AddRange(await _driverLogService.GetDriverLogEntriesForDate(_firstAffectedDay));

            // Loads one day per step after the first. For example, a first day D and a last day
            // D+2 load D, then D+1 and D+2 at i=1 and i=2, and stop at i=3; if first equals last,
            // only D is loaded.
            for (var i = 1; _lastAffectedDay >= _firstAffectedDay.AddDays(i); i++)
            {
                allExistingEntries.AddRange(await _driverLogService.GetDriverLogEntriesForDate(_firstAffectedDay.AddDays(i)));
            }
            _allExistingEntries = allExistingEntries;

            RefreshAssignmentPreview();
        }

        /// <summary>
        /// Does nothing at all, not even raise property changes, when no records are pending.
        /// Relies on InitAsync having stored _allExistingEntries before any pending entries exist.
        /// </summary>
        protected override void RefreshAssignmentPreview()
        {
            if (_pendingDriveTimes?.Count() > 0)
            {
                if (!IsOriginalVisible)
                {
                    DateTimeOffset endTime = CurrentDateStartTime.AddDays(1);
                    // Overwrite is given every existing entry of the affected range, so a record
                    // that spans midnight correctly cuts entries on both days; only the shown day
                    // is picked out below.
                    var result = _driverLogEditService.Overwrite(_allExistingEntries!, _pendingDriveTimes.Select(driveTime => driveTime.Source));
                    var mergedEntryIds = result?.Results.Select(x => x.EntryId).ToHashSet() ?? new HashSet<Guid>();
                    var allExistingEntryIds = _allExistingEntries?.Select(x => x.EntryId).ToHashSet() ?? new HashSet<Guid>();

                    // Add all the pending entries from merge result
                    AddedEntries = result?.Results?.Where(entry => !allExistingEntryIds.Contains(entry.EntryId)
                                        && entry.EventOccurredOn >= CurrentDateStartTime
                                        && entry.EventOccurredOn < endTime)?.ToList()
                                    ?? new List<IDriverLogEntry>();

                    // Remove any entries that were affected
                    DeletedEntries = Entries?.Where(entry => entry.EventOccurredOn > CurrentDateStartTime
                                            && entry.EventOccurredOn < endTime
                                            && !mergedEntryIds.Contains(entry.EntryId))?.ToList()
                                        ?? new List<IDriverLogEntry>();

                    // When an earlier affected day exists, the day-start entry is left alone here,
                    // because that earlier day's review already covers the status carried into
                    // this day.
                    var previousDutyStatus = (PreviousDatesToReviewExist() == true)
                                                ? null
                                                : Entries?.FirstOrDefault(entry => entry.EventOccurredOn == CurrentDateStartTime);


                    // If no merged entry starts exactly at midnight, the day's opening status has
                    // to come from the last status change before midnight.
                    var targetEntry = result?.Results?.FirstOrDefault(entry => entry.EventOccurredOn == CurrentDateStartTime);

                    // The proposed log starts with OFF-D (off duty)
                    if (targetEntry == null)
                    {
                        if (_allExistingEntries?.Any() == true)
                        {
                            // We need to add an entry for starting off duty and remove old entry if exists
                            if (previousDutyStatus != null)
                            {
                                DeletedEntries.Add(previousDutyStatus);
                            }

                            var offDutyBeforeDay =
                                result?.Results.Where(entry => entry.EventOccurredOn < CurrentDateStartTime
                                    && entry.EventType == HosEventType.OperatorDutyStatusChange)?.LastOrDefault();

                            // Only a status that the merge created is carried into the day; a
                            // status from an existing entry already appears in the log.
                            if (offDutyBeforeDay != null && !allExistingEntryIds.Contains(offDutyBeforeDay.EntryId))
                            {
                                // Mapping to a new DriverLogEntryWithOriginal gives a copy, so
                                // moving its time to midnight does not alter the merge result. The
                                // copy is inserted first, so it opens the day's added entries.
                                offDutyBeforeDay = _mapper.Map<DriverLogEntryWithOriginal>(offDutyBeforeDay);
                                if (offDutyBeforeDay != null)
                                {
                                    offDutyBeforeDay.EventOccurredOn = CurrentDateStartTime;
                                    AddedEntries.Insert(0, offDutyBeforeDay);
                                }
                            }
                        }
                    }
                }
                else
                {
                    AddedEntries?.Clear();
                    DeletedEntries?.Clear();
                }
                // The view's combined list and graph are computed from AddedEntries and
                // DeletedEntries, so both are raised after any change.
                OnPropertyChanged(nameof(CombinedEntries));
                OnPropertyChanged(nameof(GraphEntries));
            }
        }

        /// <summary>
        /// Keeps only the second-to-last and third-to-last comma-separated parts, trimmed, and only
        /// when there are at least three commas. For example, "A, B, C, D" reversed is D, C, B, A;
        /// Skip(2) gives B and Skip(1) gives C, so the result is "B, C". "A, B, C" is returned
        /// unchanged.
        /// </summary>
        private string? ParseAddress(string? locationDescription)
        {
            if (locationDescription != null && locationDescription.Count(c => c == ',') >= 3)
            {
                var streetCityState = locationDescription.Split(',');
                if (streetCityState.Length >= 3)
                {
                    var reversed = streetCityState.Reverse();
                    return $"{reversed.Skip(2).FirstOrDefault()?.Trim()}, {reversed.Skip(1).FirstOrDefault()?.Trim()}";
                }
            }
            return locationDescription;
        }

        /// <summary>
        /// Only the duty days of the first and last affected day are passed for certification; a
        /// single-day range passes its one day twice as the same instance, so it is certified once.
        /// </summary>
        protected override async Task<bool> CertifyAffectedDatesAsync(Func<Task<bool>>? beforeCertifying)
        {
            var start = await _dutyDayService.GetDutyDayAsync(_firstAffectedDay);
            var end = _lastAffectedDay == _firstAffectedDay ? start : await _dutyDayService.GetDutyDayAsync(_lastAffectedDay);

            // Its result is what ClaimSelectedDriveTime treats as done claiming.
            return await _certificationService.ConfirmCertify(new[] { start, end }, beforeCertifying);
        }

        protected override bool NextDatesToReviewExist()
        {
            // True while the last affected duty day starts after the shown day's start; MaxValue
            // is ruled out so an unset end never allows moving forward.
            return _lastAffectedDay < DateTimeOffset.MaxValue && _lastAffectedDay > CurrentDateStartTime;
        }

        protected override bool PreviousDatesToReviewExist()
        {
            // True while the first affected duty day starts before the shown day's start; the
            // MinValue default keeps this false before InitAsync runs.
            return _firstAffectedDay > DateTimeOffset.MinValue && _firstAffectedDay < CurrentDateStartTime;
        }

        /// <summary>
        /// Moves the shown day forward by one and reloads it through the base class's RefreshData.
        /// </summary>
        protected override void ShowNextDateToReview()
        {
            CurrentDate = CurrentDate.AddDays(1);
            RefreshData();
        }

        /// <summary>
        /// Moves the shown day back by one and reloads it through the base class's RefreshData.
        /// </summary>
        protected override void ShowPreviousDateToReview()
        {
            CurrentDate = CurrentDate.AddDays(-1);
            RefreshData();
        }


        /// <summary>
        /// A created log entry that keeps the unassigned record it was built from; Source is what
        /// gets merged into the preview and claimed.
        /// </summary>
        internal class PendingDriveTimeEntry : CreatedDriverLogEntry
        {
            public IUnassignedOperationRecord? Source { get; set; }
        }
    }
}
