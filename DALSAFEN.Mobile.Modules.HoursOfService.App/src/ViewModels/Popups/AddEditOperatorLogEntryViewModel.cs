/*
 * A popup view model that lets a driver add one duty-status event to the log, or edit one. The
 * Init overloads store the entry to edit, or the starting date and the claimed exemptions.
 * OnAppearing loads the state list and unpacks any existing entry into the editable properties,
 * converting it to the rules time zone. It also fetches the entries since the last cycle reset,
 * which Save uses for its same-minute check. Setters and the OnPropertyChanged override keep
 * SubmitAllowed and the validation flags refreshed. Save, Cancel and Delete finish by completing
 * the task behind GetResult and popping the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Popups;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Popups
{
    /// <summary>
    /// Enable drivers to individually adjust their drive status events
    /// </summary>
    internal class AddEditOperatorLogEntryViewModel : BaseViewModel, IViewModelWithResult<IDriverLogEntry>, IViewModelFor<AddEditOperatorLogEntryView>
    {
        /// <summary>
        /// Length bounds for SelectedCity. A null city passes both length checks because a lifted
        /// comparison with null is false, so SubmitAllowed rejects it separately with
        /// IsNullOrEmpty.
        /// </summary>
        private const int MAX_LOCATION_LENGTH = 55;
        private const int MIN_LOCATION_LENGTH = 3;
        private const int MIN_NOTE_LENGTH = 4;
        /// <summary>
        /// Formats a time as hour without a leading zero, minutes and the culture's AM/PM
        /// designator, e.g. 2:05 PM.
        /// </summary>
        private const string TIME_FORMAT = "h:mm tt";

        /// <summary>
        /// Stays null until OnAppearing finishes loading; while it is null, Save's same-minute
        /// conflict search finds nothing.
        /// </summary>
        private IEnumerable<IDriverLogEntry> _existingEntries;

        /// <summary>
        /// Overrides the clock when set; when null, CurrentTime falls back to the live UTC clock.
        /// </summary>
        private DateTimeOffset? _currentTimestamp;

        /// <summary>
        /// Completed once per popup; TrySetResult is used everywhere, so later completions after
        /// the first are ignored.
        /// </summary>
        private readonly TaskCompletionSource<IDriverLogEntry> _userCompletedPopup =
            new TaskCompletionSource<IDriverLogEntry>();

        private readonly IDriverContextService _driverContextService;
        private readonly IHosRulesService _hosRulesService;
        private readonly IDriverLogService _driverLogService;
        private readonly IPopUpService _popUpService;
        private readonly IStateListService _stateListService;
        private readonly IDutyExemptionService _dutyExemptionService;
        private readonly IMapper _mapper;

        public HosOperatorDutyStatus? SelectedStatus
        {
            get => GetValue<HosOperatorDutyStatus?>();
            set
            {
                // When driving may not be selected, a Driving value is dropped silently: the old
                // status stays and no change notification fires.
                if (AllowOperatorToSelectDrivingStatus || value != HosOperatorDutyStatus.Driving)
                {
                    // The exemption conflict depends on the status, so its flag is re-notified
                    // with every status change.
                    SetValue(value, nameof(SelectedStatus), nameof(HasExemptionDutyStatusConflict));
                }
            }
        }

        public TimeSpan SelectedTime
        {
            get => GetValue<TimeSpan>();
            // The time determines which exemption window applies, so the conflict flag is
            // re-notified here as well.
            set => SetValue(value, nameof(SelectedTime), nameof(HasExemptionDutyStatusConflict));
        }

        public DateTime SelectedDate
        {
            get => GetValue<DateTime>();
            set => SetValue(value, nameof(SelectedDate), nameof(HasExemptionDutyStatusConflict));
        }

        public string SelectedCity
        {
            get => GetValue<string>();
            set => SetValue(value, nameof(SelectedCity), nameof(LocationDescriptionTooShort), nameof(LocationDescriptionTooLong));
        }

        public IHasDisplayNameAndId SelectedState
        {
            get => GetValue<IHasDisplayNameAndId>();
            set => SetValue(value);
        }

        public IEnumerable<IHasDisplayNameAndId> AvailableStates
        {
            get => GetValue<IEnumerable<IHasDisplayNameAndId>>();
            set => SetValue(value);
        }

        public string OperatorNotes
        {
            get => GetValue<string>();
            set => SetValue(value, nameof(OperatorNotes), nameof(NoteDescriptionTooShort));
        }

        public IEnumerable<IShiftDutyExemption> ClaimedExemptions
        {
            get => GetValue<IEnumerable<IShiftDutyExemption>>();
            set => SetValue(value);
        }

        /// <summary>
        /// Every listed check must pass, e.g. the city "NY" fails because it is 2 characters, below
        /// the minimum of 3, and a note of 3 characters fails the minimum of 4.
        /// </summary>
        public bool SubmitAllowed => 
            !string.IsNullOrEmpty(SelectedCity) && 
            !string.IsNullOrEmpty(OperatorNotes) &&
            !NoteDescriptionTooShort &&
            SelectedStatus != null &&
            SelectedState != null &&
            !TimeConflict && !LocationDescriptionTooShort && !LocationDescriptionTooLong &&
            !HasExemptionDutyStatusConflict;

        internal DateTimeOffset CurrentTime
        {
            get => _currentTimestamp ?? DateTimeOffset.UtcNow;
            set
            {
                // Setting DateTimeOffset.MinValue (the default) is ignored. Once a real value is
                // set, CurrentTime never returns to the live clock.
                if (value > DateTimeOffset.MinValue)
                    _currentTimestamp = value;
            }
        }

        /// <summary>
        /// Both bounds are exclusive, so a time equal to MinimumTimeOfDay conflicts. A null bound
        /// makes its comparison false, so an unset bound never causes a conflict.
        /// </summary>
        public bool TimeConflict => 
            SelectedTime <= MinimumTimeOfDay || SelectedTime >= MaximumTimeOfDay ||
            IsSelectedTimeInTheFuture;

        public bool LocationDescriptionTooShort => SelectedCity?.Length < MIN_LOCATION_LENGTH;
        public bool LocationDescriptionTooLong => SelectedCity?.Length > MAX_LOCATION_LENGTH;
        public bool NoteDescriptionTooShort => OperatorNotes?.Length < MIN_NOTE_LENGTH;
        public bool HasExemptionDutyStatusConflict => CheckExemptionStatusConflict();

        public IDriverLogEntry ExistingEntry { get; private set; }
        public IDriverLogEntry ExemptionClaim { get; private set; }

        /// <summary>
        /// Exclusive time-of-day limits used by TimeConflict. They raise no notifications of their
        /// own, so OnAppearing refreshes the dependent properties explicitly.
        /// </summary>
        public TimeSpan? MinimumTimeOfDay { get; set; }
        public TimeSpan? MaximumTimeOfDay { get; set; }

        public string TimeConflictMessage
        {
            get
            {
                var currentRuleSet = _hosRulesService.GetCurrentRuleSet();
                var currentTime = TimeZoneInfo.ConvertTime(CurrentTime, currentRuleSet.TimeZoneInfo)
                    .DateTime;

                // For a time in the future, the message shows the current time in the rules time
                // zone as the latest allowed time.
                if (IsSelectedTimeInTheFuture)
                    return string.Format(Strings.AddEvent_Label_Time_Must_Be_Before_Format,
                        currentTime.ToString(TIME_FORMAT));

                // Widens the exclusive bounds into the inclusive range shown to the user, e.g. a
                // minimum of 08:00 is displayed as 8:01 AM. A null bound stays null and is shown
                // with the midnight label.
                var min = MinimumTimeOfDay + TimeSpan.FromMinutes(1);
                var max = MaximumTimeOfDay + TimeSpan.FromMinutes(-1);

                var minString = Strings.AddEvent_Label_Midnight;
                var maxString = Strings.AddEvent_Label_Midnight;

                if (min.HasValue)
                {
                    // The date only serves to turn the TimeSpan into something that can be
                    // formatted; the output contains just the time of day.
                    minString = (CurrentTime.Date.Add(min.Value)).ToString(TIME_FORMAT);
                }

                if (max.HasValue)
                {
                    maxString = (CurrentTime.Date.Add(max.Value)).ToString(TIME_FORMAT);

                    // If the selected date plus the upper limit is still ahead of now in the rules
                    // time zone, the current time replaces the upper limit in the message.
                    if (SelectedDate.Add(max ?? TimeSpan.Zero) > currentTime)
                    {
                        maxString = currentTime.ToString(TIME_FORMAT);
                    }
                }

                return string.Format(Strings.AddEvent_Label_Invalid_Time_Format, minString, maxString);
            }
        }

        public bool IsSelectedTimeInTheFuture
        {
            get
            {
                var currentRuleSet = _hosRulesService.GetCurrentRuleSet();
                // SelectedTime is added in full, so any Days component can carry the result into
                // the next day.
                var selectedTimeOfDay = SelectedDate.Add(SelectedTime);
                var adjustTime =
                    DateTime.SpecifyKind(selectedTimeOfDay,
                        DateTimeKind.Unspecified); // Do not adjust the day based on time zone hours offset
                // The DateTimeOffset constructor throws if a Utc or Local kind disagrees with the
                // offset, which is why the kind is cleared first. The result is then compared as
                // an instant, e.g. 14:00 at -05:00 equals 19:00 UTC.
                var logTime = new DateTimeOffset(adjustTime, currentRuleSet.TimeZoneOffset);

                return logTime > CurrentTime;
            }
        }

        public ICommand SaveCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand DeleteCommand { get; set; }

        public ICommand RequestOffDutyCommand { get; set; }

        public ICommand RequestOnDutyCommand { get; set; }

        public ICommand RequestSleeperBerthDutyCommand { get; set; }

        public ICommand RequestDrivingCommand { get; set; }

        /// <summary>
        /// Awaited by the opener. It yields the built entry after Save, or null after Cancel or
        /// Delete.
        /// </summary>
        public Task<IDriverLogEntry> GetResult => _userCompletedPopup.Task;

        /// <summary>
        /// Invoked by Delete only after the user confirms; the removal itself is left to whoever
        /// assigns this action.
        /// </summary>
        public Action RequestDeleteEntry { get; set; }

        public bool AllowOperatorToSelectDrivingStatus { get; set; } = true;
        public bool AllowOperatorToSelectLocation { get; set; } = true;
        public bool AllowOperatorToSelectTime { get; set; } = true;

        public bool AllowOperatorToDeleteEntry { get; set; } = true;
        /// <summary>
        /// When false, Save writes the changes directly into ExistingEntry instead of into a mapped
        /// copy.
        /// </summary>
        public bool CreateNewEntryForEdits { get; set; } = true;

        public AddEditOperatorLogEntryViewModel(IDriverContextService driverContextService,
            IHosRulesService hosRulesService, IDriverLogService driverLogService, IPopUpService popUpService,
            IStateListService stateListService, IDutyExemptionService dutyExemptionService, IMapper mapper)
        {
            _driverContextService = driverContextService;
            _hosRulesService = hosRulesService;
            _driverLogService = driverLogService;
            _popUpService = popUpService;
            _stateListService = stateListService;
            _dutyExemptionService = dutyExemptionService;
            _mapper = mapper;
            
            // Each status command goes through the SelectedStatus setter, so the Driving
            // restriction applies to the buttons too.
            RequestOffDutyCommand = new LoggingCommand(() => SelectedStatus = HosOperatorDutyStatus.OffDuty, "User selected Off Duty", this);
            
            RequestOnDutyCommand = new LoggingCommand(() => SelectedStatus = HosOperatorDutyStatus.OnDuty, "User selected On Duty", this);
            
            RequestSleeperBerthDutyCommand = new LoggingCommand(() => SelectedStatus = HosOperatorDutyStatus.SleeperBerth, "User selected Sleeper Berth", this);
            
            RequestDrivingCommand = new LoggingCommand(() => SelectedStatus = HosOperatorDutyStatus.Driving, "User selected Driving", this);
            
            // Save can execute only while SubmitAllowed holds; Delete, below, only while an
            // existing entry is being edited.
            SaveCommand = new LoggingCommand(Save, ()=>SubmitAllowed, "User submitted log entry pop up", this);
            
            CancelCommand = new LoggingCommand(async () => await Cancel(), "User canceled add / edit log entry", this);
            
            DeleteCommand = new LoggingCommand(Delete, ()=>ExistingEntry != null, "User deleted log entry", this);
        }

        /// <summary>
        /// Stores the entry to edit, or null to add a new one. OnAppearing reads ExistingEntry, so
        /// this must run before the view appears.
        /// </summary>
        public void Init(IDriverLogEntry entry, IDriverLogEntry exemptionClaim = null)
        {
            ExistingEntry = entry;
            ExemptionClaim = exemptionClaim;
        }

        /// <summary>
        /// Sets the initial date and the exemption windows that CheckExemptionStatusConflict tests
        /// the selected time against.
        /// </summary>
        public void Init(
            DateTime currentDate,
            IEnumerable<IShiftDutyExemption> claimedExemptions)
        {
            SelectedDate = currentDate;
            ClaimedExemptions = claimedExemptions;
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();

            // The states load before the existing location is parsed, because the state lookup
            // below searches AvailableStates.
            AvailableStates = (await _stateListService.GetStateListAsync())
                ?.OrderBy(s => s.Id)
                ?.ToList();

            if (ExistingEntry != null)
            {
                SelectedStatus = (HosOperatorDutyStatus)ExistingEntry.EventCode;
                OperatorNotes = ExistingEntry.Annotation;
                
                // This is only so we can have a readable time setting, we
                //  still save the original event time
                var currentRuleSet = _hosRulesService.GetCurrentRuleSet();
                // The date and time pickers show the event in the rules time zone, and Save
                // rebuilds the timestamp in that zone's offset.
                var convertedTime = TimeZoneInfo.ConvertTime(ExistingEntry.EventOccurredOn, currentRuleSet.TimeZoneInfo);
                SelectedDate = convertedTime.Date;
                SelectedTime = convertedTime.TimeOfDay;

                if (!string.IsNullOrEmpty(ExistingEntry.LocationDescription))
                {
                    // Splits on the last ", ", the reverse of FormatLocation, e.g. "Kansas City,
                    // North, MO" gives the city "Kansas City, North" and the state "MO", matched
                    // by display name or id.
                    var split = ExistingEntry.LocationDescription.Split(", ",
                        StringSplitOptions.RemoveEmptyEntries);
                    if (split.Length >= 2)
                    {
                        SelectedCity = string.Join(", ",
                            split.Take(split.Length - 1));

                        var stateName = split.Last();

                        SelectedState = AvailableStates?.FirstOrDefault(x =>
                            x.DisplayName == stateName || x.Id == stateName);

                        // If no state matches, the whole description goes into the city field and
                        // the state stays unselected, which blocks submitting until one is picked.
                        if (SelectedState == null)
                        {
                            SelectedCity = ExistingEntry.LocationDescription;
                        }
                    }
                    else
                    {
                        SelectedCity = ExistingEntry.LocationDescription;
                    }
                }
            }

            // Loaded last, so a Save before this completes skips the conflict check.
            _existingEntries = await _driverLogService.GetDriverLogEntriesSinceCycleResetAsync();

            OnPropertyChanged(nameof(SubmitAllowed));

            // Time limits may have been assigned without notifications, so the time validation is
            // refreshed once all values are in place.
            OnPropertyChanged(nameof(TimeConflict));
            OnPropertyChanged(nameof(TimeConflictMessage));
        }
        
        private async Task Cancel()
        {
            // A null result tells the opener nothing was saved. The result is set before popping,
            // so an awaiting caller resumes even if navigation fails.
            _userCompletedPopup.TrySetResult(null);

            await Navigator.PopAsync(this);
        }

        private async void Save()
        {
            var selectedDateTime = GetSelectedDateTimeWithRulesTimeZone();

            // Mapping to a fresh CreatedDriverLogEntry leaves the original entry untouched, so the
            // edit becomes a separate record.
            IDriverLogEntry editedEntry = ExistingEntry != null 
                ? _mapper.Map<IDriverLogEntry, CreatedDriverLogEntry>(ExistingEntry) 
                : new CreatedDriverLogEntry();

            if (!CreateNewEntryForEdits)
            {
                editedEntry = ExistingEntry;
                Log.Debug($"Add/Edit entry VM - Not creating a fresh log entry as {nameof(CreateNewEntryForEdits)} is set to false");
            }

            // The status is written through the concrete type; other IDriverLogEntry
            // implementations keep their existing event code.
            if(editedEntry is CreatedDriverLogEntry created)
                created.Status = SelectedStatus ?? HosOperatorDutyStatus.OffDuty;
            else if(editedEntry is DriverLogEntryDisplay display)
                display.EventCode = (int) (SelectedStatus ?? HosOperatorDutyStatus.OffDuty);

            Log.Info($"Add/Edit entry VM - operator has changed the event status to {(HosOperatorDutyStatus)editedEntry.EventCode} for {editedEntry.EntryId}");
            
            editedEntry.EditRequestedBy = _driverContextService.CurrentDriver?.Id;
            editedEntry.OperatorId = _driverContextService.CurrentDriver?.Id ?? 0;
            editedEntry.EventOccurredOn = selectedDateTime;
            editedEntry.LocationDescription = FormatLocation();
            editedEntry.Annotation = OperatorNotes;

            if (ExistingEntry != null)
            {
                // Links the edit to the event it replaces. The odometer and engine-hour readings
                // are cleared because they belonged to the original moment.
                editedEntry.OriginalEntryUniqueId = ExistingEntry.EntryId;

                editedEntry.EngineOdometer = null;
                editedEntry.DerivedOdometer = null;
                editedEntry.TotalEngineHours = null;
            }

            // Looks for another operator duty change in the same clock minute, e.g. 10:15:10
            // against 10:15:50 differs by 0.67 minutes with minute 15 on both, so it conflicts.
            // 10:15:50 against 10:16:10 has minutes 15 and 16, so it does not.
            var conflictingEntry = _existingEntries?.FirstOrDefault(history =>
                history.EventType == HosEventType.OperatorDutyStatusChange && history.EntryId != ExistingEntry?.EntryId && 
                Math.Abs((editedEntry.EventOccurredOn - history.EventOccurredOn).TotalMinutes) < 1 && history.EventOccurredOn.Minute == editedEntry.EventOccurredOn.Minute);

            if (conflictingEntry != null)
            {
                await _popUpService.DisplayAlert(Strings.AddEvent_Popup_TimeConflict_Title,
                    Strings.AddEvent_Popup_TimeConflict_Text, Strings.AddEvent_Popup_TimeConflict_OK);

                // The popup stays open with no result, so the user can pick another time.
                return;
            }

            _userCompletedPopup.TrySetResult(editedEntry);

            await Navigator.PopAsync(this);
        }

        private async void Delete()
        {
            if (await _popUpService.DisplayAlert(
                Strings.EditedLog_DeletePopup_Title,
                Strings.EditedLog_DeletePopup_Body,
                Strings.OK, Strings.Cancel))
            {
                RequestDeleteEntry?.Invoke();

                // Completes with null and closes the popup, just like a cancel.
                await Cancel();
            }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // The nested call passes SubmitAllowed, which is not in this list, so the recursion
            // stops after one level.
            if (propertyName == nameof(SelectedStatus) ||
                propertyName == nameof(SelectedTime) ||
                propertyName == nameof(OperatorNotes) ||
                propertyName == nameof(SelectedDate) ||
                propertyName == nameof(SelectedCity) ||
                propertyName == nameof(SelectedState))
            {
                OnPropertyChanged(nameof(SubmitAllowed));

                if (propertyName == nameof(SelectedTime))
                {
                    OnPropertyChanged(nameof(TimeConflict));
                    OnPropertyChanged(nameof(TimeConflictMessage));
                }
            }
        }

        private bool CheckExemptionStatusConflict()
        {
            bool hasConflict = false;

            // First check if the timestamp intersects a claim
            var selectedTimeStamp = GetSelectedDateTimeWithRulesTimeZone();
            // Takes the first claim whose window contains the selected moment. Both ends are
            // inclusive, and a null end means the claim is still open.
            var claimEvent = ClaimedExemptions?.FirstOrDefault(ex =>
                ex.StartTimestampUtc <= selectedTimeStamp &&
                (ex.EndTimestampUtc == null || ex.EndTimestampUtc >= selectedTimeStamp));

            if (claimEvent != null)
            {
                // if it intersects see if the new changed status is not the exemptions
                //  status
                if (SelectedStatus != null)
                {
                    var exemptionStatus =
                        _dutyExemptionService.GetAssociatedDutyStatus(claimEvent.Exemption);

                    // A conflict exists only when a status is chosen, the exemption maps to a
                    // status, and the two differ, e.g. a claim mapped to OffDuty with OnDuty
                    // selected.
                    if (exemptionStatus != null)
                    {
                        hasConflict = exemptionStatus != SelectedStatus;
                    }
                }
            }

            return hasConflict;
        }

        private DateTimeOffset GetSelectedDateTimeWithRulesTimeZone()
        {
            var currentRuleSet = _hosRulesService.GetCurrentRuleSet();
            // Seconds are fixed at 10 and only the hours and minutes of SelectedTime are used. A
            // date of the 3rd with a time of 14:30 at offset -06:00 gives 14:30:10-06:00 on the
            // 3rd.
            var selectedDateTime = new DateTimeOffset(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day,
                                                       SelectedTime.Hours, SelectedTime.Minutes, 10,
                                                       currentRuleSet.TimeZoneOffset);
            return selectedDateTime;
        }

        private string FormatLocation()
        {
            // Produces "City, State display name"; with no state selected, the result ends in ",
            // ".
            return SelectedCity + ", " + SelectedState?.DisplayName;
        }
    }
}
