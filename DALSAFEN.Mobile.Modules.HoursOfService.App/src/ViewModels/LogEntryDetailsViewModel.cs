/*
 * Loads one hours-of-service log entry for a details page, lets the user edit its annotation, and
 * then saves or abandons that edit. Init picks the driver or co-driver log service and finds the
 * cycle that holds the entry. It sets NextEntry or OriginEntry from the entries around it, derives
 * Duration from them, and gathers the violations for the entry's day. OnAppearing reads the Entry
 * and OriginEntry that Init sets in order to resolve the exemption type. Back navigation asks
 * before dropping an annotation that differs from the entry's, and saving writes it through the
 * service that Init chose.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using System.Windows.Input;
using DALSAFEN.Shared.HoursOfService.Common.Services;


namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class LogEntryDetailsViewModel : BaseViewModel, IViewModelFor<LogEntryDetailsPage>, IHandleBackNavigation
    {
        /// <summary>
        /// For a status or exemption-start entry, the later entry that ends it; it stays null when
        /// none exists yet.
        /// </summary>
        public IDriverLogEntry NextEntry;
        /// <summary>
        /// For an exemption-end entry (event code 0), the most recent exemption start at or before
        /// it.
        /// </summary>
        public IDriverLogEntry OriginEntry;
        private readonly IPopUpService _popUpService;
        private readonly IDriverLogService _driverLogService;
        private readonly ICoDriverLogService _coDriverLogService;
        private readonly IDutyExceptionDefinitionService _dutyExceptionDefinitionService;
        private readonly IViolationsService _violationsService;
        private readonly IHosRulesService _hosRulesService;
        private IBaseDriverLogService _userDriverLogService;
        public IDriverLogEntry Entry
        {
            get => GetValue<IDriverLogEntry>(nameof(Entry));
            set => SetValue<IDriverLogEntry>(value, nameof(Entry));
        }
        public string Annotation
        {
            get => GetValue<string>(nameof(Annotation));
            set => SetValue<string>(value, nameof(Annotation));
        }
        public IHosDutyExemption DutyExemptionType
        {
            get => GetValue<IHosDutyExemption>(nameof(DutyExemptionType));
            set
            {
                SetValue<IHosDutyExemption>(value, nameof(DutyExemptionType));
                OnPropertyChanged(nameof(ShouldDisplayDuration));
            }
        }
        public TimeSpan? Duration
        {
            get => GetValue<TimeSpan?>(nameof(Duration));
            set => SetValue<TimeSpan?>(value, nameof(Duration), nameof(DurationOver24Hours));
        }
        public IEnumerable<ViolationMessage> Violations
        {
            get => GetValue<IEnumerable<ViolationMessage>>(nameof(Violations));
            set => SetValue<IEnumerable<ViolationMessage>>(value, nameof(Violations));
        }
        /// <summary>
        /// Replaceable clock; every now-based Duration, cap and fallback in Init reads it.
        /// </summary>
        public Func<DateTimeOffset> GetUtcNow { get; set; } = () => DateTimeOffset.UtcNow;
        /// <summary>
        /// A null Duration gives null here, which counts as false.
        /// </summary>
        public bool DurationOver24Hours => Duration?.TotalDays >= 1;
        public bool ShouldDisplayDuration => Entry is IStatusEvent { EventType: HosEventType.OperatorDutyStatusChange or HosEventType.DutyExemptionChange };
        /// <summary>
        /// True only when the texts differ and at least one is non-empty, so null against "" counts
        /// as no change.
        /// </summary>
        public bool ChangesExist =>
            Entry?.Annotation != Annotation &&
            (!string.IsNullOrEmpty(Entry?.Annotation) || !string.IsNullOrEmpty(Annotation));
        public ICommand SaveCommand { get; set; }

        public LogEntryDetailsViewModel(IPopUpService popUpService,
            IDriverLogService driverLogService,
            ICoDriverLogService coDriverLogService,
            IDutyExceptionDefinitionService dutyExceptionDefinitionService,
            IViolationsService violationsService,
            IHosRulesService hosRulesService)
        {
            this._popUpService = popUpService;
            this._driverLogService = driverLogService;
            this._coDriverLogService = coDriverLogService;
            this._dutyExceptionDefinitionService = dutyExceptionDefinitionService;
            this._violationsService = violationsService;
            this._hosRulesService = hosRulesService;
            SaveCommand = new LoggingCommand(SaveUpdate, "User requested saving updated annotation", this);
        }


        public async void Init(IDriverLogEntry entry, Boolean isCodriverLogEntry)
        {
            // Taken before entry may be swapped for its Original, so the day bounds below use the
            // timestamp of the entry that was passed in.
            var entryTimestamp = entry.EventOccurredOn;
            IBaseDriverLogService userDriverLogService;
            if (isCodriverLogEntry)
            {
                userDriverLogService = _coDriverLogService;
            }
            else
            {
                userDriverLogService = _driverLogService;
            }
            // Kept so SaveUpdate writes through the same service the entry was loaded from.
            _userDriverLogService = userDriverLogService;


            //used to display the certified version of the log edited if original log was changed with its edit
            if (entry is DriverLogEntryWithOriginal entryWithOriginalEntry)
            {
                entry = entryWithOriginalEntry.Original;
            }

            Entry = entry;
            NextEntry = null;
            OriginEntry = null;

            Annotation = Entry?.Annotation;
            var cycles = await userDriverLogService.GetDriverLogCyclesAsync();
            // The latest cycle starting at or before the entry; if none does, the last cycle in
            // the list is used.
            var selectedCycle = cycles.LastOrDefault(cycle => cycle.Start <= entry.EventOccurredOn) ?? cycles.LastOrDefault();

            var allEntries = await userDriverLogService.GetDriverLogEntries(
                selectedCycle?.Start ?? DateTimeOffset.MinValue,
                DateTimeOffset.MaxValue);

            if (entry.EventType == HosEventType.OperatorDutyStatusChange)
            {
                // The first later duty status change, skipping an edited wrapper whose Original is
                // this same entry.
                NextEntry = allEntries
                    .Where(log => log.EventOccurredOn > entry.EventOccurredOn &&
                                 (log is not DriverLogEntryWithOriginal withOriginal ||
                                 withOriginal.Original != entry) &&
                                 log.EventType == HosEventType.OperatorDutyStatusChange)
                    .FirstOrDefault();
            }
            else if (entry.EventType == HosEventType.DutyExemptionChange)
            {
                if (entry.EventCode != 0)
                {

                    // An exemption start (non-zero code) is closed by the next exemption change
                    // with code 0.
                    NextEntry = allEntries
                        .Where(log => log.EventOccurredOn > entry.EventOccurredOn &&
                                      log.EventType == HosEventType.DutyExemptionChange &&
                                      log.EventCode == 0)
                        ?.FirstOrDefault();

                }
                else
                {
                    // Code 0 marks an exemption end, so the search looks backward from the
                    // beginning of the log up to this entry for the last start.
                    var allEntriesOrigin = await userDriverLogService.GetDriverLogEntries(
                    DateTimeOffset.MinValue,
                    entry.EventOccurredOn);
                    OriginEntry = allEntriesOrigin
                      .LastOrDefault(log => log.EventType == HosEventType.DutyExemptionChange &&
                                  log.EventCode != 0);
                }
            }

            if (OriginEntry != null)
            {
                // End entry: the span runs back to the exemption start, for example 08:00 to 10:30
                // gives 2:30.
                Duration = (Entry?.EventOccurredOn ?? GetUtcNow()) - OriginEntry.EventOccurredOn;
            }
            else
            {
                // With no later entry the span runs until now; a null Entry makes Duration null
                // through lifted subtraction.
                Duration = (NextEntry?.EventOccurredOn ?? GetUtcNow()) - Entry?.EventOccurredOn;
            }

            if (selectedCycle != null)
            {
                var ruleSet = _hosRulesService.GetCurrentRuleSet();
                // The timestamp's clock reading is kept unchanged and labelled with the rule set's
                // offset (zero without one), so an entry at 14:20 gives a day from 00:00 to
                // 23:59:59.999 at that offset.
                var localStartTime = new DateTimeOffset(entryTimestamp.DateTime, ruleSet?.TimeZoneOffset ?? TimeSpan.Zero);
                var currentDayStart = localStartTime.Subtract(localStartTime.TimeOfDay);
                var nextDayStart = currentDayStart.AddDays(1);
                var currentDayEnd = nextDayStart.AddMilliseconds(-1);

                // Violations are evaluated when the status ends, capped at the end of the day and
                // then at the current time.
                var violationsAsOf = NextEntry?.EventOccurredOn ?? currentDayEnd;
                violationsAsOf = violationsAsOf > currentDayEnd ? currentDayEnd : violationsAsOf;
                if (violationsAsOf > GetUtcNow())
                {
                    violationsAsOf = GetUtcNow();
                }

                // The first listed shift that started at or before the entry.
                var selectedShift = selectedCycle?.Shifts.FirstOrDefault(shift => shift.Start <= entry.EventOccurredOn);
                // Keeps non-warning violations up to the cut-off time. Of these, shift violations
                // are always kept, and others only from the shift start onward. A null shift makes
                // that comparison false, so only shift violations remain.
                Violations = _violationsService.GetViolations(selectedCycle, violationsAsOf)
                    ?.Where(vio => !vio.IsWarning && vio.Source?.Timestamp <= violationsAsOf)
                    ?.Where(vio => vio.Source?.ViolationType == HosViolationType.Shift ||
                                   (vio.Source?.Timestamp >= selectedShift?.Start))
                    ?.OrderBy(vio => vio.Source?.Timestamp);

            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            OnPropertyChanged(nameof(ShouldDisplayDuration));
            // Resets the edited annotation to the stored one each time the page appears.
            Annotation = Entry?.Annotation;
            OnPropertyChanged(nameof(DurationOver24Hours));
            // An end entry has code 0, so its exemption type comes from the code of the start
            // entry it closes.
            if (Entry is IStatusEvent { EventType: HosEventType.DutyExemptionChange })
            {
                var types = _dutyExceptionDefinitionService.GetAllDefinedDutyExemptionTypes();

                if (OriginEntry != null && OriginEntry.EventType == HosEventType.DutyExemptionChange)
                {

                    DutyExemptionType = types?.FirstOrDefault(ex => (int)ex.ExemptionType == OriginEntry.EventCode);

                }
                else
                {

                    DutyExemptionType = types?.FirstOrDefault(ex => (int)ex.ExemptionType == Entry.EventCode);
                }
            }
            // Raised even when DutyExemptionType was not assigned, so bindings still refresh.
            OnPropertyChanged(nameof(DutyExemptionType));

        }


        protected override async void NavigateBack(object args)
        {
            // Leaves without prompting when nothing changed; otherwise it leaves only if the
            // prompt returns true.
            if (ChangesExist &&
                !await _popUpService.DisplayAlert(
                    Strings.Title_UnsavedChanges,
                    Strings.LogEntryDetailsPage_UnsavedChanges_Message,
                    Strings.Button_Abandon,
                    Strings.Button_Review))
            {
                return;
            }

            await Navigator.PopAsync(this);
        }

        private async void SaveUpdate(object ignore)
        {
            // Writes onto the entry object itself, which can be the Original chosen in Init;
            // afterwards ChangesExist is false.
            Entry.Annotation = Annotation;
            // Saves through the log service of the operator the entry was opened for.
            await (_userDriverLogService ?? _driverLogService).UpdateLogEntry(Entry);
            await Navigator.PopAsync(this);
        }
    }
}
