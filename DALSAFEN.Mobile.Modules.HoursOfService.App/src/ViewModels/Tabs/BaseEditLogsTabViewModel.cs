/*
 * Backs a daily driver-log tab where pending changes are held in two in-memory lists: AddedEntries
 * for new or edited entries and DeletedEntries for removed ones. CombinedEntries merges both lists
 * with the loaded Entries for display, and GraphEntries subtracts the deletions for the duty
 * graph. The view model runs in one of three modes, chosen by which Init method is called: the
 * driver's own edits, review of an office edit-request group, or review of a drive time
 * assignment. In drive-time review, RefreshAssignmentPreview rebuilds both lists from the
 * assignment whenever Entries changes. Driver edits are saved through AcceptEditsAsync, and office
 * requests are approved or rejected through HandleEditRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using Xamarin.Essentials;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Popups;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs
{
    /// <summary>
    /// - Shows HoS Entries for the current day using <see cref="BaseViewLogsTabViewModel"/>
    /// - For user to add new entries and/or remove entries
    /// </summary>
    internal abstract class BaseEditLogsTabViewModel : BaseViewLogsTabViewModel
    {
        #region Protected Members

        /// <summary>
        /// Set only by InitReviewEditRequest. When it is non-null, the approve and reject commands
        /// act on the edit-request group, and the shipping-document properties read from it.
        /// </summary>
        protected IDriverLogEditRequestGroup _editRequestGroup;
        /// <summary>
        /// Set only by InitReviewDriveTimeAssignment. When it is non-null,
        /// RefreshAssignmentPreview, CalculatePrecedingDutyStatusAsync and
        /// CertifyAffectedDatesAsync switch to their assignment-specific behavior.
        /// </summary>
        protected IDriveTimeAssignment _driveTimeAssignment;

        protected readonly IPopUpService _popUpService;

        private readonly INetworkAccessAccessor _networkAccessAccessor;
        private readonly IDriverLogEditRequestService _editRequestService;
        private readonly IDriveTimeService _driveTimeService;
        private readonly IViolationsService _violationsService;

        protected readonly IDutyDayService _dutyDayService;
        protected readonly ICertificationService _certificationService;
        
        private readonly IOperatorEditService _operatorEditService;
        protected readonly IDriverLogEditService _driverLogEditService;

        #endregion Protected Members

        #region Public Properties

        /// <summary>
        /// editRequestGroup role: Specifies whether to use local data instead of remote server response
        /// </summary>
        public bool IsUserEdit
        {
            // Set to true by InitUserEdits and to false by both review initializers.
            get => GetValue<bool>();
            protected set => SetValue(value);
        }

        /// <summary>
        /// These three properties are computed from _editRequestGroup on every read, so
        /// InitReviewEditRequest raises change notifications for them after it sets the field.
        /// </summary>
        public bool ShippingDocumentsChanged => _editRequestGroup?.ShippingNumberChanged ?? false;

        public string OldShippingDocuments => _editRequestGroup?.OldShippingNumber ?? Strings.EditedLogs_ShippingDocumentsBlank;

        public string NewShippingDocuments => _editRequestGroup?.NewShippingNumber ?? Strings.EditedLogs_ShippingDocumentsBlank;

        public IDriveTimeAssignment DriveTimeAssignment => _driveTimeAssignment;

        /// <summary>
        /// When true, EditEntry gives each edited entry a fresh EntryId, so the edit is saved as a
        /// new record. Derived classes can override this to reuse the id.
        /// </summary>
        public virtual bool CreateNewEntryForEdits => true;

        /// <summary>
        /// Holds pending entries that are not yet in Entries. This list holds new entries, edited
        /// copies and moved exemption claims. In assignment review it holds the assignment's
        /// entries for the current day instead.
        /// </summary>
        internal virtual List<IDriverLogEntry> AddedEntries { get; set; } = new List<IDriverLogEntry>();

        /// <summary>
        /// Holds objects taken from Entries that are pending removal. CombinedEntries still lists
        /// them, while GraphEntries excludes them.
        /// </summary>
        internal virtual List<IDriverLogEntry> DeletedEntries { get; set; } = new List<IDriverLogEntry>();

        /// <summary>
        /// Union drops any deleted entry equal to one already in the sequence, so removed entries
        /// still appear once, for display. The merged list is sorted by time and mapped to display
        /// rows, with PostMapConvert applied after each map. The property is null when Entries is
        /// null.
        /// </summary>
        public virtual IEnumerable<DriverLogEntryDisplay> CombinedEntries => (Entries
                ?.Concat(AddedEntries ?? Enumerable.Empty<IDriverLogEntry>())
                .Union(DeletedEntries ?? Enumerable.Empty<IDriverLogEntry>())
                .OrderBy(x => x.EventOccurredOn)
                .Select(x => _mapper.Map<DriverLogEntryDisplay>(
                    x, opt => opt.AfterMap(PostMapConvert))));

        /// <summary>
        /// Entries as they will look after saving: additions included, deletions removed with
        /// Except, sorted by time. The edit and delete logic searches this sequence for neighboring
        /// status and exemption events.
        /// </summary>
        public virtual IEnumerable<IDriverLogEntry> GraphEntries => (Entries
                ?.Concat(AddedEntries)
                .Except(DeletedEntries)
                .OrderBy(entry => entry.EventOccurredOn));

        /// <summary>
        /// These four flags are copied onto the add/edit page in EditEntry each time it opens.
        /// </summary>
        public bool AllowOperatorToSelectDrivingStatusOnAddEdit { get; set; } = true;
        public bool AllowOperatorToSelectLocationOnAddEdit { get; set; } = true;
        public bool AllowOperatorToSelectTimeOnAddEdit { get; set; } = true;
        public bool AllowOperatorToDeleteEntryOnAddEdit { get; set; } = true;

        /// <summary>
        /// Both commands resolve their target when they run: the edit-request group if one is set,
        /// otherwise the drive time assignment.
        /// </summary>
        public ICommand ApproveEditRequestCommand { get; set; }
        public ICommand RejectEditRequestCommand { get; set; }

        public LoggingCommand<IDriverLogEntry> EditEntryCommand { get; set; }

        #endregion Public Properties

        #region Constructor

        public BaseEditLogsTabViewModel(
            IDriverLogService driverLogService,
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
            IDriverLogEditService driverLogEditService,
            IMapper mapper)
            : base(driverLogService, hosRulesService, exemptionService, mapper)
        {
            _popUpService = popUpService;
            _networkAccessAccessor = networkAccessAccessor;
            _driveTimeService = driveTimeService;
            _editRequestService = editRequestService;
            _violationsService = violationsService;
            _dutyDayService = dutyDayService;
            _certificationService = certificationService;
            _operatorEditService = operatorEditService;
            _driverLogEditService = driverLogEditService;

            // The lambda reads the fields when the command runs, so the request chosen reflects
            // whichever Init method was called last. The log message, by contrast, is fixed when
            // the constructor runs.
            ApproveEditRequestCommand = new LoggingCommand(() => HandleEditRequest(true, _editRequestGroup as IOfficeRequest ?? _driveTimeAssignment),
                message: _editRequestGroup != null
                            ? "User tapped approve Edit Requests"
                            : "User tapped approve Drive Time Assignment", sender: this);
            RejectEditRequestCommand = new LoggingCommand(() => HandleEditRequest(false, _editRequestGroup as IOfficeRequest ?? _driveTimeAssignment),
                message: _editRequestGroup != null
                            ? "User tapped reject Edit Requests"
                            : "User tapped reject Drive Time Assignment", sender: this);
            EditEntryCommand = new LoggingCommand<IDriverLogEntry>(EditEntry,
                message: "User tapped edit entry", sender: this);
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Driver edit mode: loads the day and sets IsUserEdit, while the pending lists keep their
        /// current contents.
        /// </summary>
        public virtual void InitUserEdits(DateTimeOffset currentDate)
        {
            Init(currentDate);
            IsUserEdit = true;
        }

        /// <summary>
        /// Review mode for an office edit-request group. The group drives the shipping-document
        /// comparison and is the request that approve or reject sends.
        /// </summary>
        public virtual void InitReviewEditRequest(DateTimeOffset currentDate, IDriverLogEditRequestGroup editRequestGroup)
        {
            Init(currentDate);
            IsUserEdit = false;
            _editRequestGroup = editRequestGroup;

            OnPropertyChanged(nameof(ShippingDocumentsChanged));
            OnPropertyChanged(nameof(NewShippingDocuments));
            OnPropertyChanged(nameof(OldShippingDocuments));
        }

        public virtual void InitReviewDriveTimeAssignment(DateTimeOffset currentDate, IDriveTimeAssignment assignment)
        {
            Init(currentDate);
            IsUserEdit = false;
            _driveTimeAssignment = assignment;

            Title = string.Format(Strings.ReviewAssignmentEdited_Title, currentDate);

            // Init may already have run the preview before the assignment was set, so it is
            // rebuilt here with the assignment in place.
            RefreshAssignmentPreview();
            // New assignment should not delete any entries
            DeletedEntries = new List<IDriverLogEntry>();
            // This replaces the removals the preview just computed. Any later Entries notification
            // reruns the preview and fills the list again.
            OnPropertyChanged(nameof(CombinedEntries));
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Hooks every Entries change so that the assignment preview follows reloads of the day.
        /// The preview itself only notifies CombinedEntries and GraphEntries, so it does not call
        /// itself again.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Entries))
            {
                RefreshAssignmentPreview();
            }
        }

        /// <summary>
        /// Replaces both pending lists with what the assignment would do to the current log date.
        /// Additions are limited to the window from day start up to, but not including, day start
        /// plus one day. Removals are the loaded entries whose EntryId the assignment deletes
        /// within the same window. Does nothing outside assignment review.
        /// </summary>
        protected virtual void RefreshAssignmentPreview()
        {
            if (_driveTimeAssignment == null) { return; }

            // Determine min and max DateTimes of assignment
            var assignmentStart = _driveTimeAssignment?.AddedEntries
                ?.Select(entry => entry.EventOccurredOn).DefaultIfEmpty().Min() ?? DateTimeOffset.MinValue;
            // For example, with CurrentDateStartTime at midnight on the 5th, only events from
            // midnight on the 5th up to, but not including, midnight on the 6th are kept.
            var endTime = CurrentDateStartTime.AddDays(1); // Only show up until end of current log date

            // Live Preview Assignment
            List<IDriverLogEntry> assignedEntries =
                _driveTimeAssignment?.AddedEntries
                    ?.Where(entry => entry.EventOccurredOn >= CurrentDateStartTime 
                                     && entry.EventOccurredOn < endTime).ToList()
                ?? new List<IDriverLogEntry>();

            // When the assignment starts on an earlier day, the last assigned entry at or before
            // day start is put first, so the graph opens in the status carried over from the
            // previous day. It is the last such entry in list order.
            if (_driveTimeAssignment.AddedEntries?.Any() == true 
                && CurrentDateStartTime > _driveTimeAssignment.AddedEntries.Select(entry => entry.EventOccurredOn).Min())
            {
                // Add Previous Entry from Previous Day First Off Duty Event
                assignedEntries.Insert(0,
                    _driveTimeAssignment.AddedEntries.LastOrDefault(entry => entry.EventOccurredOn <= CurrentDateStartTime));
            }
            // Assignment times are shifted into the rule set's time zone so that they line up with
            // the day window and the loaded entries.
            foreach (var assignedEntry in assignedEntries)
            {
                assignedEntry.EventOccurredOn = _hosRulesService.ConvertToRuleTimeZone(assignedEntry.EventOccurredOn);
            }
            // Removals are then taken from Entries by EntryId. Loaded entries that carry an
            // Original and fall after the assignment's earliest entry are also marked as removed.
            AddedEntries = assignedEntries;

            // Live Preview Removals
            DeletedEntries = Entries?.Where(entry => _driveTimeAssignment?.DeletedEntries
                                                         ?.Any(deletedEntry => deletedEntry.EntryId == entry.EntryId) == true
                                                     && entry.EventOccurredOn >= CurrentDateStartTime
                                                     && entry.EventOccurredOn < endTime).ToList()
                             ?? new List<IDriverLogEntry>();
            // Also add tz-adjusted but unmodified entries
            var tzAdjustments = Entries?.Where(entry => entry is DriverLogEntryWithOriginal withOriginal
                                                         && withOriginal.EventOccurredOn > assignmentStart);
            // The variable is a lazy query over Entries, so it is checked for contents before it
            // is appended.
            if (tzAdjustments is { } && tzAdjustments.Any())
            {
                DeletedEntries.AddRange(tzAdjustments);
            }

            // Recalculate Preceding Duty Status
            CalculatePrecedingDutyStatusAsync();

            // The preceding-status call above is started without being awaited, so these
            // notifications can fire before it finishes.
            OnPropertyChanged(nameof(CombinedEntries));
            OnPropertyChanged(nameof(GraphEntries));
        }

        /// <summary>
        /// After the base calculation, if the assignment removes the day's first loaded entry, the
        /// status entering the day is taken from the assignment instead. The source is its last
        /// added entry at or before day start, and its EventCode is read as a duty status.
        /// </summary>
        protected async override Task CalculatePrecedingDutyStatusAsync()
        {
            await base.CalculatePrecedingDutyStatusAsync();

            if (_driveTimeAssignment != null && DeletedEntries.Contains(Entries.FirstOrDefault()))
            {
                // Use Precedent State from AddedEntries
                var lastDeletedEntryDuty = _driveTimeAssignment.AddedEntries
                    ?.LastOrDefault(entry => entry.EventOccurredOn <= CurrentDateStartTime);
                if (lastDeletedEntryDuty is {})
                {
                    PrecedingDutyStatus = (HosOperatorDutyStatus?)lastDeletedEntryDuty.EventCode;
                }
            }
        }

        /// <summary>
        /// Returns the entry's time of day in the current rule set's time zone. For example, 14:30
        /// UTC in a zone five hours behind gives 09:30. Returns null when the entry is null or no
        /// rule set time zone is available.
        /// </summary>
        private TimeSpan? GetTimeInRuleSetTimeZone(IDriverLogEntry entry)
        {
            if (entry is { })
            {
                var ruleset = _hosRulesService.GetCurrentRuleSet();
                var timeZoneInfo = ruleset?.TimeZoneInfo;
                if (timeZoneInfo is { })
                {
                    var convertedTime = TimeZoneInfo.ConvertTime(entry.EventOccurredOn, timeZoneInfo);
                    return convertedTime.TimeOfDay;
                }
            }

            return null;
        }

        /// <summary>
        /// Opens the add/edit page for an entry and stores the result as pending changes. The
        /// allowed time range is bounded by the nearest duty-status or exemption events before and
        /// after the entry, among entries not marked deleted. If the user saves, the old entry is
        /// replaced, and any exemption claim tied to it moves with it. Claimed exemptions that now
        /// end after the new time are cut back to that time.
        /// </summary>
        protected virtual async void EditEntry(IDriverLogEntry entry)
        {
            var limitationEventTypes = new[]
            {
                HosEventType.OperatorDutyStatusChange,
                HosEventType.DutyExemptionChange,
            };

            var associatedExemptionClaim = GetAssociatedExemptionClaim(entry);
            // CombinedEntries still contains deleted rows, so they are filtered out here by id
            // before the neighbors are searched.
            var deletedEntryIds = DeletedEntries?.Select(deleted => deleted.EntryId) ?? Enumerable.Empty<Guid>();
            var existingEntries = CombinedEntries
                ?.Where(existing => !deletedEntryIds.Contains(existing.EntryId));
            /*
             * Determine earliest possible time to allow edit such that the entry
             *  never occurs before any previous or later entry.
             * When adding a new entry, default time to current time
             */
            var previousEntry = existingEntries?.LastOrDefault(existing =>
                existing.EventOccurredOn < entry.EventOccurredOn
                && limitationEventTypes.Contains(existing.EventType));

            // The previous neighbor is the last match and the next neighbor is the first match,
            // both in CombinedEntries' time order.
            var nextEntry = existingEntries?.FirstOrDefault(existing =>
                existing.EventOccurredOn > entry.EventOccurredOn
                && limitationEventTypes.Contains(existing.EventType));

            await _hosRulesService.GetDutyDayStartForEvent(entry.EventOccurredOn);
            var ruleset = _hosRulesService.GetCurrentRuleSet();
            var timeZoneInfo = ruleset?.TimeZoneInfo;
            // The bounds are times of day in the rule set zone. A null bound leaves that side of
            // the picker open.
            var minTime = GetTimeInRuleSetTimeZone(previousEntry);
            var maxTime = GetTimeInRuleSetTimeZone(nextEntry);

            var editedLogEntry = await Navigator.PushWithResultAsync<AddEditOperatorLogEntryViewModel, IDriverLogEntry>(x =>
            {
                x.Init(entry, associatedExemptionClaim);
                x.AllowOperatorToDeleteEntry = AllowOperatorToDeleteEntryOnAddEdit;
                x.AllowOperatorToSelectDrivingStatus = AllowOperatorToSelectDrivingStatusOnAddEdit;
                x.AllowOperatorToSelectLocation = AllowOperatorToSelectLocationOnAddEdit;
                x.AllowOperatorToSelectTime = AllowOperatorToSelectTimeOnAddEdit;
                x.CreateNewEntryForEdits = CreateNewEntryForEdits;
                // The previous neighbor is looked up in the loaded Entries. If it was already
                // moved from its Original time, no minimum is applied.
                var previousEntryInGraph = Entries?.FirstOrDefault(existing => existing.EntryId == previousEntry?.EntryId);
                if (previousEntryInGraph is DriverLogEntryWithOriginal editedOriginal
                    && editedOriginal.Original?.EventOccurredOn != editedOriginal.EventOccurredOn)
                {
                    // Don't restrict edited entries before own Original time.
                    x.MinimumTimeOfDay = null;
                }
                else if (minTime is { })
                {
                    // Seconds are dropped, so a neighbor at 09:30:45 gives a minimum of 09:30.
                    x.MinimumTimeOfDay = new TimeSpan(minTime.Value.Hours, minTime.Value.Minutes, 0);
                }

                if (nextEntry is { } && maxTime is { })
                {
                    x.MaximumTimeOfDay = new TimeSpan(maxTime.Value.Hours, maxTime.Value.Minutes, 0);
                }
                
                // Deleting from the page goes through DeleteEntryAsync, which asks for a reason
                // and also removes the linked exemption claim.
                x.RequestDeleteEntry = async () => await DeleteEntryAsync(entry, associatedExemptionClaim);
            }, animate: true);

            // A null result means the page was closed without saving, and nothing changes.
            if (editedLogEntry is { })
            {
                // A loaded entry is marked deleted. A pending addition being edited again is
                // dropped from AddedEntries.
                RemoveEntry(entry);
                if (CreateNewEntryForEdits)
                {
                    editedLogEntry.EntryId = Guid.NewGuid(); //Make sure we use a new EntryID for every submitted edit
                }

                AddedEntries.Add(editedLogEntry);

                // A claim found near the old time is replaced by a copy linked to it through
                // Original. The copy is placed 1 ms before the edited entry, so it sorts just
                // ahead of it.
                if (associatedExemptionClaim is { })
                {
                    RemoveEntry(associatedExemptionClaim);
                    var autoClaim = _mapper.Map<DriverLogEntryWithOriginal>(associatedExemptionClaim);
                    autoClaim.EventOccurredOn = editedLogEntry.EventOccurredOn.AddMilliseconds(-1);
                    autoClaim.Original = associatedExemptionClaim;
                    autoClaim.EntryId = Guid.NewGuid();
                    AddedEntries.Add(autoClaim);

                    // Update/Replace Existing Claims
                    var existingClaim = ClaimedExemptions.FirstOrDefault(
                        claim => claim.ExemptionMode == (HosDutyExemption)associatedExemptionClaim.EventCode
                        && Math.Abs((associatedExemptionClaim.EventOccurredOn - claim.StartTimestampUtc).TotalSeconds) < MatchExemptionClaimWithInSeconds);
                    // The matching claimed exemption has the same mode and a start within
                    // MatchExemptionClaimWithInSeconds of the old claim time. It is swapped for an
                    // edited copy that starts at the new claim time.
                    if (existingClaim is { })
                    {
                        var editedClaim = _mapper.Map<EditedDutyExemption>(existingClaim);
                        editedClaim.StartTimestampUtc = autoClaim.EventOccurredOn;
                        ClaimedExemptions = ClaimedExemptions.Where(claim => claim != existingClaim).Append(editedClaim);
                    }
                }

                // The searches below use GraphEntries, which now reflects the replacement made
                // above.
                OnPropertyChanged(nameof(CombinedEntries));

                // Determine previous and subsequent Limitation and off duty Entries for Exemption Claims

                var prevEvent = GraphEntries.LastOrDefault(record => record.EventOccurredOn < entry.EventOccurredOn
                                                                     && record.EventType == HosEventType.OperatorDutyStatusChange);
                // An exemption clear is a limitation change with code zero; the latest one after the
                // previous status (if any) and before the old time is removed.
                var nextOffDutyEvent = GraphEntries.LastOrDefault(record => record.EventType == HosEventType.DutyExemptionChange
                                                                            && record.EventCode == 0
                                                                            && record.EventOccurredOn > (prevEvent?.EventOccurredOn ?? DateTimeOffset.MinValue)
                                                                            && record.EventOccurredOn < entry.EventOccurredOn);

                // This finds an exemption that ends after the previous status change, at or before
                // the old time, and after the new time. For example, an exemption ending at 10:00
                // with the entry moved from 10:00 to 09:45 is cut to end at 09:45. With no
                // previous status change the lifted comparison against null is false, so nothing
                // matches.
                var prevExemption = ClaimedExemptions.FirstOrDefault(ex => ex.EndTimestampUtc > prevEvent?.EventOccurredOn
                                                                           && ex.EndTimestampUtc <= entry.EventOccurredOn
                                                                           && ex.EndTimestampUtc > editedLogEntry.EventOccurredOn);

                // The exemption clear found between the previous status change and the old time is
                // dropped from the pending view.
                if (nextOffDutyEvent is { })
                {
                    RemoveEntry(nextOffDutyEvent);
                }
            
                // Handle Preceeding Exemptions
                if (prevExemption is {})
                {
                    //set prev state exemption end timestamp to new editedLogEntry.EventOccurredOn
                    var editedClaim = _mapper.Map<EditedDutyExemption>(prevExemption);
                    editedClaim.EndTimestampUtc = editedLogEntry.EventOccurredOn;
                    ClaimedExemptions = ClaimedExemptions.Where(claim => claim != prevExemption).Append(editedClaim);
                }
            }
        }

        /// <summary>
        /// Prompts for a deletion reason until a non-blank reason is entered or the prompt returns
        /// null. A null reply changes nothing. A pending addition is simply discarded. A loaded
        /// entry is marked deleted together with its exemption claim and the clear that follows
        /// that claim.
        /// </summary>
        protected async Task DeleteEntryAsync(IDriverLogEntry entry, IDriverLogEntry associatedExemptionClaim = null)
        {
            // Confirm to Account for Exemption Claims
            string reason;
            do
            {
                reason = await _popUpService.DisplayPrompt(Strings.EditedLog_DeletePopup_Title,
                    Strings.EditedLog_DeletePopup_Body,
                    Strings.Delete,
                    Strings.Cancel,
                    Strings.EditedLog_DeletePopup_Placeholder,
                    -1);

                // A reason is required. A blank reply shows an alert, and the while condition asks
                // again.
                if (!string.IsNullOrWhiteSpace(reason))
                {
                    entry.Annotation = reason;
                    // Entries that exist only as pending additions have nothing to mark inactive,
                    // so they are just removed.
                    if (AddedEntries.Any(n => n.EntryId == entry.EntryId))
                    {
                        AddedEntries.RemoveAll(n => n.EntryId == entry.EntryId);
                    }
                    else
                    {
                        var existingEntryToDelete = Entries.FirstOrDefault(logEntry => logEntry.EntryId == entry.EntryId);
                        if (existingEntryToDelete is { })
                        {
                            DeletedEntries.Add(existingEntryToDelete);
                        }

                        // When the caller gave no claim for a duty-status change, the claim is
                        // searched for in GraphEntries. It is the first non-zero exemption change
                        // later than the entry time minus the matching window, and before the next
                        // status change if one exists.
                        if (associatedExemptionClaim is null
                            && entry.EventType == HosEventType.OperatorDutyStatusChange)
                        {
                            var nextStatusEvent = GraphEntries?.FirstOrDefault(record => record.EventOccurredOn > entry.EventOccurredOn
                                && record.EventType == HosEventType.OperatorDutyStatusChange);
                            var searchEntries = GraphEntries;
                            if (nextStatusEvent is { })
                            {
                                searchEntries = searchEntries.Where(record => record.EventOccurredOn < nextStatusEvent.EventOccurredOn);
                            }
                            associatedExemptionClaim = searchEntries?.FirstOrDefault(record =>
                                            record.EventOccurredOn > entry.EventOccurredOn.AddSeconds(-MatchExemptionClaimWithInSeconds)
                                            && record.EventType == HosEventType.DutyExemptionChange
                                            && record.EventCode != 0);
                        }

                        if (associatedExemptionClaim is { })
                        {
                            DeletedEntries.Add(associatedExemptionClaim);
                            // The claimed exemption is removed only when both its start and its
                            // mode match the claim entry.
                            ClaimedExemptions = ClaimedExemptions.Where(claim => claim.StartTimestampUtc
                                                                                 != associatedExemptionClaim.EventOccurredOn ||
                                                                                 claim.ExemptionMode
                                                                                 != (HosDutyExemption)
                                                                                 associatedExemptionClaim.EventCode);
                            // The clear that ends the claim is the first zero-code exemption
                            // change after it in Entries.
                            var associatedExemptionClear = GetAssociatedExemptionClear(associatedExemptionClaim);
                            if (associatedExemptionClear is { })
                            {
                                DeletedEntries.Add(associatedExemptionClear);
                            }
                        }
                        
                    }
                }
                else if (reason != null)
                {
                    await _popUpService.DisplayAlert(Strings.EditedLog_DeletePopup_Title,
                        Strings.EditedLog_DeletePopup_Required,
                        Strings.OK);
                }
            } while (string.IsNullOrWhiteSpace(reason) && reason != null);

            // This notification fires on cancel too, which only refreshes the view.
            OnPropertyChanged(nameof(CombinedEntries));
        }

        /// <summary>
        /// Sends the approval or rejection of the current office request to the server and closes
        /// the page when the result can be applied. With no network connection it shows an alert
        /// and sends nothing. IsLoading guards against repeated taps while the call is running.
        /// </summary>
        protected async void HandleEditRequest(bool accept, IOfficeRequest request)
        {
            // Only edit-request groups and drive time assignments are handled. Any other request
            // is logged and ignored.
            if(!(request is IDriverLogEditRequestGroup) && !(request is IDriveTimeAssignment))
            {
                Log.Warning($"{nameof(BaseEditLogsTabViewModel)}.{nameof(HandleEditRequest)}(bool accept, IOfficeRequest request) - request was unexpected type");
                return;
            }
                  
            bool wasAlreadyCertified = false;
            var allowHosUpdate = false;
            var hasReceivedServerResponse = false;

            // Prevent button press bounce
            if (IsLoading)
            {
                return;
            }

            // This flag must be cleared at the end of the method, or later taps are ignored.
            IsLoading = true;

            if (_networkAccessAccessor.NetworkAccess == NetworkAccess.Internet)
            {
                OfficeRequestUploadResult approvalUploadResult = null;

                hasReceivedServerResponse = false;

                // Accept should force any certified day[s] to require recertification.
                if (accept)
                {
                    // Approval runs inside the certification confirmation as its callback. The
                    // callback's success flag becomes the recorded server response.
                    hasReceivedServerResponse = await CertifyAffectedDatesAsync(async () =>
                    {
                        var dutyDay = await _dutyDayService.GetDutyDayAsync(CurrentDate);

                        // The certification state is read before approval, so that a day certified
                        // beforehand can be uncertified once the upload succeeds.
                        if (dutyDay?.CertifiedOn != null)
                            wasAlreadyCertified = true;

                        switch (request)
                        {
                            case IDriverLogEditRequestGroup editRequestGroup:
                                approvalUploadResult = await _editRequestService.ApproveRequestGroupAsync(editRequestGroup);
                                break;
                            case IDriveTimeAssignment editRequestGroup:
                                approvalUploadResult = await _driveTimeService.ApproveAsync(editRequestGroup);
                                break;
                        }

                        if (approvalUploadResult.UploadSuccessful && wasAlreadyCertified && accept)
                        {
                            // A shipping-number change is applied by the approval, so the duty day
                            // is read again before it is uncertified.
                            if (ShippingDocumentsChanged)
                            {
                                dutyDay = await _dutyDayService.GetDutyDayAsync(CurrentDate);
                            }

                            await _certificationService.UncertifyDutyDayAsync(dutyDay);
                        }
                        else if (approvalUploadResult.Obsolete)
                        {
                            // An obsolete request has already been rejected on the server. An
                            // alert is shown and the page is closed here, and the later failure
                            // alert is skipped because Obsolete is true.
                            var obsoleteMessage = Strings.EditRequest_ApproveObsolete_Message;
                            if (request is IDriveTimeAssignment)
                            {
                                obsoleteMessage = Strings.DriveTimeAssignment_ApproveObsolete_Message;
                            }

                            Log.Info($"Edit request or Drive time assignment [{request.Id}] was obsolete (already rejected on the server)");
                            await _popUpService.DisplayAlert(Strings.EditRequest_UploadFailed_Title, obsoleteMessage,
                                Strings.EditRequest_Unavailable_AcceptButton);
                            await Navigator.PopAsync();
                        }

                        var result = approvalUploadResult.UploadSuccessful;
                        return result;
                    });

                    //Update our Violations Messages
                    await _violationsService.CalculateViolationsMessages();
                }
                else
                {
                    // Reject returns a plain success flag, and approvalUploadResult stays null on
                    // this path.
                    switch (request)
                    {
                        case IDriverLogEditRequestGroup editRequestGroup:
                            hasReceivedServerResponse = await _editRequestService.RejectRequestGroupAsync(editRequestGroup);
                            break;
                        case IDriveTimeAssignment driveTimeAssignment:
                            hasReceivedServerResponse = await _driveTimeService.RejectAsync(driveTimeAssignment);
                            break;
                            /* WHATEVER GETS NO HIT IS NOT AN ALLOWABLE TYPE...  */
                    }
                }

                // && binds tighter than ||. The result can be applied when the upload succeeded
                // with no conflicts, or when any server response was reported.
                allowHosUpdate = (approvalUploadResult?.UploadSuccessful ?? false)
                                 && approvalUploadResult?.HadConflicts == false
                                 || hasReceivedServerResponse;

                // If the change will be applied right away, don't alert about failed upload
                if (allowHosUpdate)
                {
                    await Navigator.PopAsync();
                }
                else if (approvalUploadResult?.Obsolete != true)
                {
                    // The message starts as the generic one and is replaced by a type-specific
                    // message or a data-conflict message below.
                    var requestTypeName = "Request";
                    var dataConflictMessage = accept
                        ? Strings.EditRequest_ApproveFailed_Message
                        : Strings.EditRequest_RejectFailed_Message;
                    if (request is IDriveTimeAssignment)
                    {
                        requestTypeName = "Drive time assignment";
                        dataConflictMessage = accept ? Strings.DriveTimeAssignment_Popup_AcceptFailed : Strings.DriveTimeAssignment_Popup_RejectFailed;

                        if (approvalUploadResult?.HadConflicts == true)
                        {
                            dataConflictMessage = Strings.DriveTimeAssignment_Popup_DataConflict;
                            hasReceivedServerResponse = true;
                        }
                    }
                    else if (request is IDriverLogEditRequestGroup)
                    {
                        requestTypeName = "Edit Request";
                        if (approvalUploadResult?.HadConflicts == true)
                        {
                            dataConflictMessage = Strings.EditRequest_Popup_DataConflict;
                            hasReceivedServerResponse = true;
                        }
                    }

                    // Within this branch allowHosUpdate is false. On accept the second term is
                    // therefore true, and on reject approvalUploadResult is null so the third term
                    // is true. As a result the alert shows in both cases.
                    var hadFailure = hasReceivedServerResponse
                                     || !allowHosUpdate && accept // reject always succeeds, so we only need to think about accept
                                     || (approvalUploadResult?.UploadSuccessful ?? false) == false;
                    if (hadFailure)
                    {
                        Log.Warning($"Failed to {(accept ? "accept" : "reject")} {requestTypeName} [{request.Id}] for {request.LogStartedOn}: " +
                                    $"Upload OK: {approvalUploadResult?.UploadSuccessful} | " +
                                    $"Is Obsolete: {approvalUploadResult?.Obsolete} | " +
                                    $"Had data conflicts: {approvalUploadResult?.HadConflicts} " +
                                    dataConflictMessage);
                        await _popUpService.DisplayAlert(
                            Strings.EditRequest_UploadFailed_Title, dataConflictMessage,
                            Strings.EditRequest_Unavailable_AcceptButton);
                    }
                }

            }
            else // no network access
            {
                await _popUpService.DisplayAlert(Strings.EditRequest_Unavailable_Title,
                    Strings.EditRequest_Unavailable_Message,
                    Strings.EditRequest_Unavailable_AcceptButton);
            }

            IsLoading = false;
        }

        /// <summary>
        /// Certifeis <see cref="CurrentDate"/> or all dates affected by drive time assignements
        /// </summary>
        /// <returns>True if certified.</returns>
        protected virtual async Task<bool> CertifyAffectedDatesAsync(Func<Task<bool>> beforeCertifying)
        {
            // Without an assignment only CurrentDate is confirmed. With one, every log date the
            // assignment affects is loaded as a duty day and confirmed together. Null dates are
            // skipped.
            if (_driveTimeAssignment == null)
            {
                return await _certificationService.ConfirmCertify(CurrentDate.Date, beforeCertifying);
            }

            // Load Log Dates from Drive Time Assignment
            var dutyDays = new List<IDutyDay>();
            foreach (var logDate in _driveTimeAssignment?.AffectsLogDates)
            {
                if (logDate is { })
                {
                    var dutyDay = await _dutyDayService.GetDutyDayAsync(logDate.Value);
                    dutyDays.Add(dutyDay);
                }
            }

            // The result comes from the certification service and is also what HandleEditRequest
            // stores as the server response.
            return await _certificationService.ConfirmCertify(dutyDays, beforeCertifying);
        }

        /// <summary>
        /// Saves the driver's pending edits. It uncertifies the day if needed, records each
        /// addition as a manual duty-status change, and marks each deletion inactive. It then saves
        /// the whole change as one operator edit, clears the pending lists and reloads. It returns
        /// true whether or not the operator-edit save succeeds.
        /// </summary>
        protected async Task<bool> AcceptEditsAsync()
        {
            var dutyDay = await _dutyDayService.GetDutyDayAsync(CurrentDate);

            //we need to uncertify via the server
            /* _certificationService.SignDutyDayAsync(dutyDay, false) just does the work of this method
            * except it uses _logCertificationService.SaveCertification(false) which has low utility
            */
            if (dutyDay?.CertifiedOn != null)
            {
                //now we uncertify with the server
                await _certificationService.UncertifyDutyDayAsync(dutyDay);
            }

            // One id groups all parts of this save into a single operator edit.
            var editRequestGroupId = Guid.NewGuid();

            for (var i = 0; i < AddedEntries.Count; i++)
            {
                var memoryEntry = AddedEntries[i];
                // Each in-memory entry is replaced by the one the service returns. That returned
                // entry is what the operator edit below classifies.
                AddedEntries[i] = await _driverLogService.RecordManualDutyStatusChange((HosOperatorDutyStatus)memoryEntry.EventCode,
                    memoryEntry.LocationDescription,
                    memoryEntry.Annotation,
                    memoryEntry.EventOccurredOn,
                    memoryEntry.AssetId,
                    memoryEntry.OriginalEntryUniqueId
                );

                Log.Info($"User added driver log entry {(HosOperatorDutyStatus)memoryEntry.EventCode} for " +
                         $"{memoryEntry.EventOccurredOn} at {memoryEntry.LocationDescription} with annotation: " +
                         $"{memoryEntry.Annotation}");
            }

            // Mark Deleted Entries
            foreach (var entry in DeletedEntries)
            {
                // Every deleted entry is marked inactive here, including the ones that edits
                // replace.
                await _driverLogService.MarkEntryAsInactive(entry);
                Log.Info($"User removed driver log entry {(HosOperatorDutyStatus)entry.EventCode} for " +
                         $"{entry.EventOccurredOn} at {entry.LocationDescription} with annotation: {entry.Annotation}");

            }

            // Mark Approved Edited Entries as Inactive
            try
            {
                // Additions without an OriginalEntryUniqueId are new. Those with one are edits. A
                // deleted entry that an edit points back to is obsolete, and the remaining
                // deletions are plain deletions.
                var newEntries = AddedEntries?.Where(entry => entry.OriginalEntryUniqueId is null);
                var editedEntries = AddedEntries.Where(entry => entry.OriginalEntryUniqueId is { }).ToList();
                // These are lazy queries over the pending lists, so they must be read before the
                // lists are cleared below.
                var obsoleteEntries = DeletedEntries.Where(entry => editedEntries.Any(edit => edit.OriginalEntryUniqueId == entry.EntryId));
                var deletedEntries = DeletedEntries.Where(entry => !obsoleteEntries.Contains(entry));

                // A duty day id of 0 is sent as null.
                await _operatorEditService.SaveOperatorEditAsync(editRequestGroupId, dutyDay?.Id == 0 ? null : dutyDay?.Id, newEntries, editedEntries, deletedEntries, obsoleteEntries);
            }
            catch (Exception ex)
            {
                // The failure is only logged, and the lists are still cleared and the data
                // reloaded.
                Log.Error(ex, $"While trying to save operator driver log edit");
            }

            // Must be cleared at this point in order to accurately refresh state info
            AddedEntries.Clear();
            DeletedEntries.Clear();

            // The reload runs after clearing, so CombinedEntries and GraphEntries rebuild from the
            // stored log alone.
            await RefreshData();

            //Update our Violations Messages
            await _violationsService.CalculateViolationsMessages();

            return true;
        }

        /// <summary>
        /// Finds the non-zero exemption change within MatchExemptionClaimWithInSeconds of the
        /// entry. When several loaded entries match, the one closest in time wins. For example,
        /// claims 3 s before and 1 s after the entry give the one 1 s after. When none are loaded,
        /// the first match among pending additions is used.
        /// </summary>
        protected IDriverLogEntry GetAssociatedExemptionClaim(IDriverLogEntry entry)
        {
            var possibleClaims = Entries.Where(
                record => record.EventType == HosEventType.DutyExemptionChange
                && record.EventCode != 0
                && Math.Abs((entry.EventOccurredOn - record.EventOccurredOn).TotalSeconds) < MatchExemptionClaimWithInSeconds);
            IDriverLogEntry associatedExemptionClaim = possibleClaims?.FirstOrDefault();
            if (possibleClaims?.Count() > 1)
            {
                // Pick closest claim
                associatedExemptionClaim = possibleClaims
                    .OrderBy(claim => Math.Abs((entry.EventOccurredOn - claim.EventOccurredOn).TotalSeconds))
                    .FirstOrDefault();
            }
            else if (possibleClaims?.Any() != true)
            {
                // Pending exemption claims haven't been saved yet, search added entries
                possibleClaims = AddedEntries.Where(
                    record => record.EventType == HosEventType.DutyExemptionChange
                    && record.EventCode != 0
                    && Math.Abs((entry.EventOccurredOn - record.EventOccurredOn).TotalSeconds) < MatchExemptionClaimWithInSeconds);
                associatedExemptionClaim = possibleClaims?.FirstOrDefault();
            }

            return associatedExemptionClaim;
        }

        /// <summary>
        /// Returns the first zero-code exemption change after the given claim, in Entries order. It
        /// searches only loaded entries and returns null if there is none.
        /// </summary>
        protected IDriverLogEntry GetAssociatedExemptionClear(IDriverLogEntry entry)
        {
            var possibleClaims = Entries.Where(
                record => record.EventType == HosEventType.DutyExemptionChange
                          && record.EventCode == 0
                          && record.EventOccurredOn > entry.EventOccurredOn);
            IDriverLogEntry associatedExemptionClaim = possibleClaims?.FirstOrDefault();
            return associatedExemptionClaim;
        }

        /// <summary>
        /// Pending removal works two ways. A loaded entry is added to DeletedEntries, so it stays
        /// visible in CombinedEntries. A pending addition is dropped outright. An entry found in
        /// neither list is left alone.
        /// </summary>
        protected void RemoveEntry(IDriverLogEntry entry)
        {
            var existingLogEntry = Entries.FirstOrDefault(logEntry => logEntry.EntryId == entry.EntryId);
            if (existingLogEntry != null)
            {
                DeletedEntries.Add(existingLogEntry);
            }
            else
            {
                // A pending addition has no stored record to delete, so it is removed from the
                // list rather than marked.
                var addedEntry = AddedEntries?.FirstOrDefault(logEntry => logEntry.EntryId == entry.EntryId);
                if (addedEntry != null)
                {
                    AddedEntries.Remove(addedEntry);
                }
            }
        }

        #endregion Protected Methods

       
    }
}
