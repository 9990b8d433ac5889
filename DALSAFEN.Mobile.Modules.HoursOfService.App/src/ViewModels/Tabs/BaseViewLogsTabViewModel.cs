/*
 * Serves as the base view model for a tab that shows one duty day of a driver's log together with
 * the exemptions claimed around it. On the first appearance, RefreshData asks the rules service
 * where the duty day containing CurrentDate starts. It then loads claimed exemptions over a window
 * reaching back one rule week, loads that date's entries filtered to exemption and duty status
 * changes, and derives IsActiveShift and PrecedingDutyStatus from them. PostMapConvert reads the
 * loaded Entries and ClaimedExemptions to set exemption text and edit flags on each mapped entry,
 * so it only gives correct results after a refresh. Subclasses add date paging by overriding the
 * next/previous hooks.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using System.Threading.Tasks;
using System.Windows.Input;
using Strings = DALSAFEN.Mobile.Modules.HoursOfService.App.Strings;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs
{
    internal abstract class BaseViewLogsTabViewModel : BaseViewModel
    {
        /// <summary>
        /// RefreshData keeps only entries whose event type is in this list, so PostMapConvert and
        /// IsActiveShift never see other event types.
        /// </summary>
        protected HosEventType[] DisplayedEvents = new[]
        {
            HosEventType.DutyExemptionChange,
            HosEventType.OperatorDutyStatusChange, 
        };
        
        /// <summary>
        /// Tolerance in seconds for treating a duty status change as the one that opens a claimed
        /// exemption. Recorded timestamps of the two events can differ slightly.
        /// </summary>
        protected const int MatchExemptionClaimWithInSeconds = 15;
        
        /// <summary>
        /// Set on the first OnAppearing so later appearances keep the loaded data instead of
        /// querying the services again.
        /// </summary>
        private bool _hasAppeared;
        
        protected readonly IDriverLogService _driverLogService;
        protected readonly IHosRulesService _hosRulesService;
        protected readonly IDutyExemptionService _exemptionService;
        protected readonly IMapper _mapper;

        public DateTimeOffset CurrentDate
        {
            get => GetValue<DateTimeOffset>();
            set => SetValue(value);
        }
        
        public DateTimeOffset CurrentDateStartTime
        {
            get => GetValue<DateTimeOffset>();
            set => SetValue(value);
        }

        public IEnumerable<IDriverLogEntry> Entries
        {
            get => GetValue<IEnumerable<IDriverLogEntry>>();
            set => SetValue(value);
        }
        
        public List<IOperatorDutyStatusEvent> StatusEvents
        {
            get => GetValue<List<IOperatorDutyStatusEvent>>();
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

        public HosOperatorDutyStatus? PrecedingDutyStatus
        {
            get => GetValue<HosOperatorDutyStatus?>();
            set => SetValue(value);
        } 
        
        /// <summary>
        /// Stays false unless a subclass overrides NextDatesToReviewExist. Code that changes the
        /// date raises a change notice for it so the button re-evaluates.
        /// </summary>
        public bool AllowNextButton => NextDatesToReviewExist();
        
        public ICommand ViewNextLogCommand { get; set; }

        public BaseViewLogsTabViewModel(IDriverLogService driverLogService, 
            IHosRulesService hosRulesService, 
            IDutyExemptionService exemptionService, 
            IMapper mapper)
        {
            _driverLogService = driverLogService;
            _hosRulesService = hosRulesService;
            _exemptionService = exemptionService;
            _mapper = mapper;

            Entries = new List<IDriverLogEntry>();

            CurrentDate = DateTimeOffset.Now;
            
            ViewNextLogCommand = new LoggingCommand(ShowNextDateToReview,
                "Operator requested to view next log", this);
        }
        
        /// <summary>
        /// Only sets the date. Data is loaded on the first OnAppearing, so Init should be called
        /// before the tab appears.
        /// </summary>
        public virtual void Init(DateTimeOffset currentDate)
        {
            CurrentDate = currentDate;
        }
        
        public override async void OnAppearing()
        {
            base.OnAppearing();

            // Only the first appearance triggers RefreshData. A later reload must call RefreshData
            // directly.
            if (_hasAppeared)
                return;

            _hasAppeared = true;

            await RefreshData();
        }

        /// <summary>
        /// Steps run in order because each step depends on the one before: the duty-day start fixes
        /// the exemption window, and the filtered Entries feed IsActiveShift.
        /// </summary>
        protected async Task RefreshData()
        {
            IsLoading = true;
            
            // Both localZone and the WeekDurationDays read below tolerate a null ruleset.
            var ruleset = _hosRulesService.GetCurrentRuleSet();
            var localZone = ruleset?.TimeZoneInfo ?? TimeZoneInfo.Local;

            // AllowNextButton is re-raised here because subclasses may compare against
            // CurrentDateStartTime when deciding whether later dates exist.
            CurrentDateStartTime = await _hosRulesService.GetDutyDayStartForEvent(CurrentDate);
            OnPropertyChanged(nameof(AllowNextButton));
            // Example: with a duty day starting at 06:00 on day 10 and a WeekDurationDays of 7,
            // exemptions are loaded from 06:00 on day 3 to 06:00 on day 11. With no ruleset, the
            // window is just the one duty day.
            var logStart = CurrentDateStartTime.AddDays(-(ruleset?.WeekDurationDays ?? 0));
            var logEnd = CurrentDateStartTime.AddDays(1);
            
            ClaimedExemptions = await _exemptionService.GetClaimedExemptionsAsync(logStart, logEnd);

            // A null result from the service becomes an empty sequence, so Entries is never null
            // after a refresh.
            Entries = ((await _driverLogService
                         .GetDriverLogEntriesForDate(CurrentDate)) ?? Enumerable.Empty<IDriverLogEntry>())
                         ?.Where(entry => DisplayedEvents.Contains(entry.EventType));
            
            IsActiveShift = await _driverLogService.ContainsMostRecentStatus(Entries);
            await CalculatePrecedingDutyStatusAsync();
            
            IsLoading = false;
        }
        
        /// <summary>
        /// Receives the source object and its already-mapped display entry, and sets the exemption
        /// message, exemption status, CanEdit and CanDelete on the display entry.
        /// </summary>
        protected void PostMapConvert(object source, DriverLogEntryDisplay destination)
        {
            var isExemptionInProgress = false;
            if (source is IDriverLogEntry entry && entry.EventType == HosEventType.OperatorDutyStatusChange)
            {
                // This event is a status change, but does it fall within a claimed exemption?
                IShiftDutyExemption exemptionAtEntry = ClaimedExemptions
                   ?.FirstOrDefault(e => 
                       entry.EventOccurredOn.ToUniversalTime() >= e.StartTimestampUtc.AddSeconds(-MatchExemptionClaimWithInSeconds) && 
                       (e.EndTimestampUtc == null || entry.EventOccurredOn.ToUniversalTime() < e.EndTimestampUtc));
                // The lookup widens each exemption start by the tolerance. Example: an exemption
                // starting 12:00:00 UTC with no end matches a status change at 11:59:50. It also
                // matches one at 12:30:00, but only the first is within 15 seconds of the start
                // and so flagged.
                if (exemptionAtEntry != null)
                {
                    // entry matches claimed exemption
                    if (Math.Abs((exemptionAtEntry.StartTimestampUtc - destination.EventOccurredOn).TotalSeconds) < MatchExemptionClaimWithInSeconds)
                    {
                        // this is the entry that starts the exemption, not the one that ends it.
                        isExemptionInProgress = true;
                    }
                }
            }

            if (destination.EventType == HosEventType.DutyExemptionChange)
            {
                // Event codes for yard move and personal conveyance mark an exemption start. Any
                // other exemption code is handled as an end.
                if (destination.EventCode == (int) HosDutyExemption.YardMove)
                {
                    destination.ExemptionMessage = Strings.Event_YardMove_Start;
                    destination.ExemptionStatus = true;
                }
                else if (destination.EventCode == (int) HosDutyExemption.PersonalConveyance)
                {
                    destination.ExemptionMessage = Strings.Event_PersonalConveyance_Start;
                    destination.ExemptionStatus = true;
                }
                else
                {
                    // this is an "END" event - check what we are ending
                    var lastExemptionEvent = Entries?.LastOrDefault(record =>
                        record.EventType == HosEventType.DutyExemptionChange && record.EventOccurredOn < destination.EventOccurredOn);
                    // The end is matched to the latest earlier exemption event in Entries. If
                    // there is none, or it has another code, ExemptionMessage keeps its mapped
                    // value.
                    if (lastExemptionEvent?.EventCode == (int) HosDutyExemption.YardMove)
                    {
                        destination.ExemptionMessage = Strings.Event_YardMove_End;
                    }
                    else if (lastExemptionEvent?.EventCode == (int) HosDutyExemption.PersonalConveyance)
                    {
                        destination.ExemptionMessage = Strings.Event_PersonalConveyance_End;
                    }
                }
            }

            // Local entries keep their own CanEdit flag, and either kind loses editing when it
            // opens an exemption.
            if (source is ILocalDriverLogEntry localEntry)
            {
                // can't edit entries with matching exemptions
                destination.CanEdit = localEntry.CanEdit && !isExemptionInProgress;
            }
            else
            {
                destination.CanEdit = !isExemptionInProgress;
            }

            destination.CanDelete = isExemptionInProgress;
        }
 
        protected override void NavigateBack(object args)
        {
            // Back first steps to an earlier date when a subclass reports one, and only leaves the
            // page once there is none.
            if (PreviousDatesToReviewExist())
            {
                ShowPreviousDateToReview();
            }
            else
            {
                Navigator?.PopAsync(this);
            }
        }

        /// <summary>
        /// Uses CurrentDateStartTime, so it must run after that value is set in RefreshData.
        /// </summary>
        protected virtual async Task CalculatePrecedingDutyStatusAsync()
        {
            HosOperatorDutyStatus status = 
                await _driverLogService.GetPrecedingDutyStatusAsync(CurrentDateStartTime);
            PrecedingDutyStatus = status;
        }
        
        /// <summary>
        /// Base behaviour is a single date with no paging. Subclasses override these hooks together
        /// with the Show methods.
        /// </summary>
        protected virtual bool NextDatesToReviewExist()
        {
            return false;
        }

        protected virtual bool PreviousDatesToReviewExist()
        {
            return false;
        }

        /// <summary>
        /// The base only refreshes the Next button. Overrides change the date and reload.
        /// </summary>
        protected virtual void ShowNextDateToReview()
        {
            OnPropertyChanged(nameof(AllowNextButton));
        }
        protected virtual void ShowPreviousDateToReview()
        {
            OnPropertyChanged(nameof(AllowNextButton));
        }
    }
}
