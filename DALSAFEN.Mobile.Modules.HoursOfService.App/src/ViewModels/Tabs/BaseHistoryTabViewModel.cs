using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using Xamarin.Forms;
using System.Collections.Concurrent;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using AutoMapper;
using DALSAFEN.Shared.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.XamarinForms.Navigation;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs
{
    internal abstract class BaseHistoryTabViewModel : DALSAFEN.Shared.Mobile.Framework.ViewModels.BaseViewModel
    {
        #region Private Fields

        protected readonly IDriverLogService _driverLogService;
        private readonly IHosDateContext _hosDateContext;
        private readonly IHosRulesService _hosRulesService;
        private readonly IHosCalculationService _hosCalculationService;
        private readonly IDutyExemptionService _exemptionService;
        private readonly IMapper _mapper;

        private bool _isSubscribed = false;
        private bool _datesLoadedInBackground = false;

        #endregion

        #region Public Properties

        public DateTime CurrentDate { 
            get => _hosDateContext.CurrentDate; 
            set
            {
                _hosDateContext.CurrentDate = value;
            }
        }

        public IEnumerable<DriverLogEntryDisplay> Entries {
            get => GetValue<IEnumerable<DriverLogEntryDisplay>>();
            set => SetValue(value);
        }

        public IEnumerable<DailyShiftTimeRecord> OnDutyTimes
        {
            get => GetValue<IEnumerable<DailyShiftTimeRecord>>();
            set => SetValue(value, additionalPropertyInvalidations: $"{nameof(OnDutyTimesTotal)}");
        }

        /// <summary>
        /// The cycle total row rides in the same list as the daily rows; setting OnDutyTimes also
        /// raises this property.
        /// </summary>
        public DailyShiftTimeRecord OnDutyTimesTotal =>
            OnDutyTimes?.FirstOrDefault(x => x.IsCycleTotal);

        public IEnumerable<IViolationWarningBase> Violations {
            get => GetValue<IEnumerable<IViolationWarningBase>>();
            set => SetValue(value);
        }

        public IEnumerable<IShiftDutyExemption> ClaimedExemptions
        {
            get => GetValue<IEnumerable<IShiftDutyExemption>>();
            set => SetValue(value);
        }

        public bool IsActiveShift
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        #endregion


        #region Commands

        public ICommand EditCommand
        {
            get;
            set;
        }
        #endregion

        #region .ctor

        /// <summary>
        /// This field keeps track of the first launch of this class.
        /// It is used to prevent the Dispose method from deleting the entries in the event that
        /// Dispose() is called on the first launch, which would cause the binding/cached entries to be deleted.
        /// </summary>
        private bool _isFirstRun = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public BaseHistoryTabViewModel(IDriverLogService driverLogService,
            IHosRulesService hosRulesService, 
            IHosDateContext hosDateContext, 
            IHosCalculationService hosCalculationService,
            IDutyExemptionService exemptionService,
            IMapper mapper)
        {
            _driverLogService = driverLogService;
            _hosRulesService = hosRulesService;
            _hosDateContext = hosDateContext;
            _hosCalculationService = hosCalculationService;
            _exemptionService = exemptionService;
            _mapper = mapper;

            EditCommand = new LoggingCommand(Edit, "User requested edit", this);
        }
        #endregion

        #region Management Methods

        /// <summary>
        /// This dictionary acts as a persisting memory for the list that gets displayed on the
        /// History screens. If the user previously navigated to a specific date, then we will 
        /// load from this instead of recounting. Despite the overhead, the performance of the app
        /// is noticibly better off doing this.
        /// </summary>
        internal ConcurrentDictionary<string, IEnumerable<DriverLogEntryDisplay>> CachedEntries = new ConcurrentDictionary<string, IEnumerable<DriverLogEntryDisplay>>();

        public override void OnAppearing()
        {
            base.OnAppearing();

            if (!_isSubscribed)
            {
                // Removes the handler before adding it so a handler left from an earlier
                // appearance is never attached twice.
                _hosDateContext.DateChanged -= OnDateChanged;
                _hosDateContext.DateChanged += OnDateChanged;

                _driverLogService.EntryAdded -= OnEntryAdded;
                _driverLogService.EntryAdded += OnEntryAdded;

                _isSubscribed = true;
            }

            LoadData();
        }

        public override void OnDisappearing()
        {
            // Only the date handler is removed here. The entry-added handler stays attached while
            // the screen is hidden so a new entry still clears the cache.
            _hosDateContext.DateChanged -= OnDateChanged;
            _isSubscribed = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// Removes all cached data. This is a destructive method intended for logging off.
        /// </summary>
        public void ResetCacheData()
        {
            // The first call, unless a new entry came first, only clears the first-run flag, so
            // the entries loaded at start stay bound and cached.
            if (!_isFirstRun)
            {
                _datesLoadedInBackground = false;
                CachedEntries.Clear();
                LoadData();
            }
            else
            {
                _isFirstRun = false;
            }
        }

        /// <summary>
        /// Loads all the data for this weekly calendar. Also loads in all
        /// of the entries for the days in the background
        /// </summary>
        private async void LoadData()
        {
            // Update header date text
            OnPropertyChanged(nameof(CurrentDate));

            // The date context is refreshed before the week's totals are computed, so CurrentDate
            // and the week reflect the latest state.
            await _hosDateContext.Refresh();
            OnDutyTimes = await _driverLogService.CalculateWeekOfOnDutyTimesAsync();

            TryLoadCache();

            // Start the loading of cached data in the background if not already done
            if (!_datesLoadedInBackground)
            {
                // Loads each weekday of the week in the background so later date changes find them
                // in the cache. The cycle total row has no day of its own and is skipped.
                Task.Run(() => 
                {
                    if (OnDutyTimes != null && OnDutyTimes.Any())
                    {
                        foreach (var times in OnDutyTimes.Where(times => !times.IsCycleTotal))
                        {
                            RetrieveEntriesForSelectedDate(times.Date);
                        }
                    }
                });
                // Set as soon as the task starts, not when it completes, so a second LoadData
                // never queues another background pass.
                _datesLoadedInBackground = true;
            }
        }

        private void OnEntryAdded(object sender, IDriverLogEntry e)
        {
            // Unsubscribes before resetting; OnAppearing subscribes again, so at most one reset
            // happens per visible period. A new entry always resets: the first-run skip is only
            // for a reset on first launch, so it is cleared first.
            _driverLogService.EntryAdded -= OnEntryAdded;
            _isFirstRun = false;
            ResetCacheData();
        }

        /// <summary>
        /// Retrieves all of the entries that corresponds to the selected date in the weekly calendar
        /// </summary>
        protected virtual async void RetrieveEntriesForSelectedDate(DateTime? specificDate = default)
        {
            // With no date given, the selected date is loaded, and the result is written to
            // Entries as well as to the cache.
            DateTime retrievalDate = specificDate == null ? CurrentDate : (DateTime)specificDate;

            if (retrievalDate == DateTime.MinValue || retrievalDate == DateTime.MaxValue)
            {
                Log.Verbose($"Selected History date is not set, skipping loading history");
                return;
            }

            // Background loads pass a specific date and leave the loading indicator alone; only
            // loads for the selected date show it.
            if (specificDate == null)
                IsLoading = true;

            var ruleSet = _hosRulesService.GetCurrentRuleSet();
            var cycles = await _driverLogService.GetDriverLogCyclesAsync();
            // Calculate driver shift start and end times
            DateTimeOffset start = new DateTimeOffset(
                DateTime.SpecifyKind(retrievalDate, DateTimeKind.Unspecified),
                ruleSet?.TimeZoneOffset ?? TimeSpan.Zero);
            // Drops the time of day, then adds the rule set's day start time, so the day runs from
            // that start for 24 hours less 1 ms. For example, a 12:00 start gives 12:00 up to
            // 11:59:59.999 the next day.
            start = start.Subtract(start.TimeOfDay);
            var time = await _hosRulesService.GetDayStartTimeAsync(retrievalDate);
            start = start.Add(time);
            DateTimeOffset end = start.AddDays(1).AddMilliseconds(-1);
            // Today's window ends now, so violations and exemptions after the current moment are
            // left out.
            if (end > DateTimeOffset.Now) end = DateTimeOffset.Now;


            // Get extra exemptions from AOBRD
            var claimed = (await _exemptionService.GetClaimedExemptionsAsync(start.AddDays(-(ruleSet?.WeekDurationDays ?? 8)), end));
            // A background load of another day only fills the cache; the visible day keeps its own
            // exemptions, violations and entries.
            var isVisibleDay = retrievalDate.Date == CurrentDate.Date;
            if (isVisibleDay) ClaimedExemptions = claimed;

            var violations = new List<IViolationWarningBase>();
            
            foreach (var cycle in cycles)
            {
                // Only cycles that began before the end of the window can hold violations for this
                // day; warnings are dropped.
                if (cycle.Start < end)
                {
                    violations.AddRange(_hosCalculationService.GetViolations(cycle, ruleSet, end)
                        ?.Where(violation => !violation.IsWarning));
                }
            }

            // Violations is only assigned when some exist, so a day without violations keeps the
            // value set for the previously loaded date.
            if (isVisibleDay && violations != null && violations.Any())
            {
                Violations = violations
                    .Where(violation => violation.Timestamp >= start &&
                    violation.Timestamp <= end);
            }

            // Keeps claims starting inside the day; since such a claim always starts before end,
            // the end timestamp test never changes the result.
            var claimedToday = claimed?.Where(claim =>
                claim.StartTimestampUtc >= start &&
                (claim.StartTimestampUtc <= end ||
                (claim.EndTimestampUtc <= end))
            );

            await CompileEntriesAsync(claimedToday, retrievalDate);

            if (isVisibleDay) IsActiveShift = await _driverLogService.ContainsMostRecentStatus(Entries);
            IsLoading = false;
        }

        /// <summary>
        /// Opens the log editing screen for the currently selected date.
        /// </summary>
        private async void Edit()
        {
            await Navigator.PushAsync<EditLogsViewModel>(x => x.InitUserEdits(CurrentDate), true);
        }

        /// <summary>
        /// Executes when the current selected date changes in the weekly calendar
        /// </summary>
        protected virtual void OnDateChanged(object sender, EventArgs e)
        {
            // Update header date text
            OnPropertyChanged(nameof(CurrentDate));

            TryLoadCache();
        }

        /// <summary>
        /// A date seen before is shown from the cache without recounting; otherwise it is loaded
        /// and then cached.
        /// </summary>
        private protected void TryLoadCache()
        {
            // Try to get values from cache
            if (CachedEntries.TryGetValue(CurrentDate.ToString(), out IEnumerable<DriverLogEntryDisplay> cachedEntries))
            {
                Entries = cachedEntries;
                Log.Info("Loading Entries from cache");
            }
            else
            {
                RetrieveEntriesForSelectedDate();
            }
        }

        #endregion

        /// <summary>
        /// Derived tabs may override this to add entries not returned for the date; the base adds
        /// none.
        /// </summary>
        protected virtual Task<IEnumerable<IDriverLogEntry>> GetExtraEntriesAsync(DateTime date) => Task.FromResult(Enumerable.Empty<IDriverLogEntry>());

        public async Task CompileEntriesAsync(IEnumerable<IShiftDutyExemption> claimedExemptions, DateTime date)
        {
            var entriesForDate = await _driverLogService.GetDriverLogEntriesForDate(date);
            var extraEntries = await GetExtraEntriesAsync(date);
            if (extraEntries != null && extraEntries.Any())
            {
                // Extra entries are merged in and the combined list is reordered by event time,
                // because the exemption rows rely on time order.
                entriesForDate = entriesForDate?.Concat(extraEntries)?.OrderBy(entry => entry.EventOccurredOn);
            }
            var appointmentEntries = entriesForDate.Where(
                entry => entry.EventType == HosEventType.LoggingExemptionChange);
            // Other-work events are not shown as rows of their own; they only produce 150 air-mile
            // messages on nearby rows.
            entriesForDate = entriesForDate.Except(appointmentEntries);

            var output = entriesForDate.Select(entry => _mapper.Map<DriverLogEntryDisplay>(entry)).Where(item => item != null).ToList();

            void appendExemptionMessage(DateTimeOffset timestamp, bool isLoggingExemption, string message, bool status)
            {
                // Matches a displayed row within 2 seconds of the timestamp that has no exemption
                // message yet; for non-logging exemptions only a yard move row qualifies, so
                // personal conveyance markers always get a new row.
                var existing = output.FirstOrDefault(entry => 
                    Math.Abs((entry.EventOccurredOn - timestamp).TotalSeconds) < 2 &&
                    (
                        (isLoggingExemption || entry.EventType == HosEventType.DutyExemptionChange) &&
                        (entry.ExemptionMessage == null)
                    )
                );
                if (existing == null)
                {
                    try
                    {
                        // With no matching row, the last row at or before the timestamp is copied
                        // and the copy is inserted right after it to carry the message, which
                        // keeps the list in time order. With no such row the message is not shown.
                        var beforeEntry = output.LastOrDefault(entry => entry.EventOccurredOn <= timestamp);
                        if (beforeEntry == null) return;
                        existing = _mapper.Map<DriverLogEntryDisplay>(beforeEntry);
                        output.Insert(output.IndexOf(beforeEntry)+1, existing);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                    }
                }
                existing.ExemptionMessage = message;
                existing.ExemptionStatus = status;
            }

            if (appointmentEntries != null && appointmentEntries.Any())
            {
                foreach (var entry in appointmentEntries)
                {
                    // An event code of 1 marks the exemption as claimed; any other code shows the
                    // violation message with a false status.
                    var has150 = entry.EventCode == (int)HosLoggingExemption.AirMile150;
                    appendExemptionMessage(entry.EventOccurredOn, true, has150 
                        ? Strings.Event_150AirMileLoggingExemption_Claimed
                        : Strings.Event_150AirMileLoggingExemption_Violation, has150);
                }
            }

            try
            {
                var exemptions = claimedExemptions?.Where(ex => ex?.ExemptionMode != null);
                if (exemptions?.Any() ?? false)
                {
                    foreach (var exemption in exemptions)
                    {
                        if (exemption.ExemptionMode == HosDutyExemption.PersonalConveyance)
                        {
                            appendExemptionMessage(exemption.StartTimestampUtc, false, Strings.Event_PersonalConveyance_Start, true);
                            if (exemption.EndTimestampUtc.HasValue)
                            {
                                appendExemptionMessage(exemption.EndTimestampUtc.Value, false, Strings.Event_PersonalConveyance_End, false);
                            }
                        }
                        else if (exemption.ExemptionMode == HosDutyExemption.YardMove)
                        {
                            appendExemptionMessage(exemption.StartTimestampUtc, false,Strings.Event_YardMove_Start, true);
                            if (exemption.EndTimestampUtc.HasValue)
                            {
                                appendExemptionMessage(exemption.EndTimestampUtc.Value, false, Strings.Event_YardMove_End, false);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex);
            }

            // The key is the date's default string form, the same one TryLoadCache looks up with
            // CurrentDate, so both must keep using the same DateTime formatting. TryAdd keeps the
            // first list stored for a date, and only ResetCacheData clears it.
            CachedEntries.TryAdd(date.ToString(), output);
            if (date.Date == CurrentDate.Date) Entries = output;
        }

        

    }
}
