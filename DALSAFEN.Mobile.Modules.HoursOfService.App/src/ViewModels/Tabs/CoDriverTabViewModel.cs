/*
 * Drives the co-driver tab, showing the co-driver's current duty status, the time of their last
 * status change, the current vehicle and trailer, and their log entries for CurrentDate. Setting
 * CurrentDate reloads the entries and maps each one to a DriverLogEntryDisplay. RefreshAsync
 * reloads the status, change time and entries, and raises change notices for the derived text and
 * vehicle properties. Commands record a new duty status for the co-driver, open an entry's
 * details, and switch or remove the co-driver, with the switch refused while the operator is
 * driving. Back navigation raises HomeMenuPressed through a weak event manager instead of leaving
 * the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using Xamarin.Forms;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Tabs;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Strings = DALSAFEN.Mobile.Modules.HoursOfService.App.Strings;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs
{
    internal class CoDriverTabViewModel : BaseViewModel, ICoDriverViewModel, IViewModelFor<CoDriverTabView>, ITabViewModel
    {
        private readonly IDutyStatusMonitoringService _dutyStatusMonitoringService;
        private readonly ICoDriverLogService _coDriverLogService;
        private readonly IDriverContextService _driverContextService;
        private readonly IVehicleContextService _vehicleContextService;
        private readonly IPopUpService _popUpService;
        private readonly IMapper _mapper;

        /// <summary>
        /// Handlers are held through a WeakEventManager, so a subscribing page is not kept alive by
        /// this view model.
        /// </summary>
        public event EventHandler HomeMenuPressed
        {
            add => _homeMenuPressedEventManager?.AddEventHandler(value, nameof(HomeMenuPressed));
            remove => _homeMenuPressedEventManager?.RemoveEventHandler(value, nameof(HomeMenuPressed));
        }

        public DateTime CurrentDate
        {
            get => GetValue<DateTime>();
            set
            {
                SetValue(value);
                // Every assignment, including one to the same date, starts a reload of entries.
                // The reload is not awaited, so the setter returns before Entries changes.
                RetrieveEntriesForDate(value);
            }
        }

        public IEnumerable<IDriverLogEntry> Entries
        {
            get => GetValue<IEnumerable<IDriverLogEntry>>();
            set => SetValue(value);
        }
        
        public HosOperatorDutyStatus CurrentDutyStatus
        {
            get => GetValue<HosOperatorDutyStatus>();
            set => SetValue(value);
        }
        
        public DateTimeOffset? DutyStatusUpdateTimeUtc
        {
            get => GetValue<DateTimeOffset?>();
            set => SetValue(value);
        }
        
        /// <summary>
        /// Statuses missing from _statusStringMapping produce an empty string rather than an
        /// exception.
        /// </summary>
        public string CurrentDutyStatusText
        {
            get
            {
                if (_statusStringMapping.ContainsKey(CurrentDutyStatus))
                    return _statusStringMapping[CurrentDutyStatus];

                return string.Empty;
            }
        }
        
        /// <summary>
        /// These read the vehicle context on each access and do not notify by themselves.
        /// RefreshAsync raises their change notices so bindings pick up vehicle or trailer changes.
        /// </summary>
        public IMotorCarrierVehicle CurrentAsset => _vehicleContextService?.CurrentVehicle;
        public string CurrentTrailer => _vehicleContextService?.CurrentTrailer?.Name;
        public string CurrentVehicleName => _vehicleContextService?.CurrentVehicle?.Name;
        
        public ICommand RequestOffDutyCommand { get; set; }
        public ICommand RequestOnDutyCommand { get; set; }
        public ICommand RequestSleeperBerthDutyCommand { get; set; }
        public ICommand RowTappedCommand { get; set; }
        public ICommand RemoveCoDriverCommand { get; set; }
        public ICommand SwitchCoDriverCommand { get; set; }
        
        public IDriver CoDriver => _driverContextService.CurrentCoDriver;

        public bool IsActive { get; set; }
        
        private readonly WeakEventManager _homeMenuPressedEventManager = new WeakEventManager();

        /// <summary>
        /// Maps each displayable duty status to its localized label for CurrentDutyStatusText.
        /// </summary>
        internal Dictionary<HosOperatorDutyStatus, string> _statusStringMapping
            = new Dictionary<HosOperatorDutyStatus, string>
            {
                {HosOperatorDutyStatus.Driving, Strings.StatusView_Status_Driving},
                {HosOperatorDutyStatus.OffDuty, Strings.StatusView_Status_OffDuty},
                {HosOperatorDutyStatus.OnDuty, Strings.StatusView_Status_OnDuty},
                {HosOperatorDutyStatus.SleeperBerth, Strings.StatusView_Status_SleeperBerth},
            };

        public CoDriverTabViewModel(IDutyStatusMonitoringService dutyStatusMonitoringService, ICoDriverLogService coDriverLogService, IDriverContextService driverContextService, IVehicleContextService vehicleContextService, IPopUpService popUpService, IMapper mapper)
        {
            _dutyStatusMonitoringService = dutyStatusMonitoringService;
            _coDriverLogService = coDriverLogService;
            _driverContextService = driverContextService;
            _vehicleContextService = vehicleContextService;
            _popUpService = popUpService;
            _mapper = mapper;

            RequestOffDutyCommand =
                new LoggingCommand(() => { RequestChangeDutyStatus(HosOperatorDutyStatus.OffDuty); },
                    "Codriver requested to switch to off duty", this);
            RequestOnDutyCommand =
                new LoggingCommand(() => { RequestChangeDutyStatus(HosOperatorDutyStatus.OnDuty); },
                    "Codriver requested to switch to on duty", this);
            RequestSleeperBerthDutyCommand =
                new LoggingCommand(() => { RequestChangeDutyStatus(HosOperatorDutyStatus.SleeperBerth); },
                    "Codriver requested to switch to sleeper berth duty", this);
            RowTappedCommand = new LoggingCommand<IDriverLogEntry>(RowTapped, "User selected a row from the log",
                this);
            SwitchCoDriverCommand = new LoggingCommand(SwitchCoDriver, "User tapped switch codriver", this);
            RemoveCoDriverCommand = new LoggingCommand(RemoveCoDriver, "Remove CoDriver tapped", this);
        }

        public override async void OnAppearing()
        {
            // IsLoading is set before the base call so the indicator shows for the whole refresh.
            IsLoading = true;
            
            base.OnAppearing();
            await RefreshAsync();
            
            IsLoading = false;
        }
        
        public async Task RefreshAsync()
        {
            IsLoading = true;
            
            // The status is read on every refresh, but the last-change time is only updated while
            // a co-driver is set.
            CurrentDutyStatus = await _coDriverLogService.GetOperatorDutyStatusAsync();
            if (_driverContextService.CurrentCoDriver != null)
            {
                // Only the last 14 days are searched. If there is no status change in that window,
                // DutyStatusUpdateTimeUtc becomes null.
                var codriverLogEntries = await _coDriverLogService
                                               .GetDriverLogEntries(DateTime.Now.AddDays(-14), DateTime.Now);

                DutyStatusUpdateTimeUtc = codriverLogEntries
                    .Where(n => n.EventType == HosEventType.OperatorDutyStatusChange)
                    .OrderByDescending(n => n.EventOccurredOn)
                    .FirstOrDefault()?
                    .EventOccurredOn;
            }

            // This reload is started without being awaited, so RefreshAsync can finish and clear
            // IsLoading before the entries arrive.
            RetrieveEntriesForDate(CurrentDate);
            OnPropertyChanged(nameof(CurrentDutyStatusText));
            OnPropertyChanged(nameof(CurrentAsset));
            OnPropertyChanged(nameof(CurrentTrailer));
            OnPropertyChanged(nameof(CurrentVehicleName));

            IsLoading = false;
        }

        protected virtual async void RetrieveEntriesForDate(DateTime dateTime)
        {
            // The default DateTime means no date has been chosen yet, so nothing is loaded.
            if (dateTime == default)
            {
                return;
            }

            IsLoading = true;

            var entries = await _coDriverLogService
                .GetDriverLogEntriesForDate(dateTime);

            // Entries are mapped to DriverLogEntryDisplay for binding. The mapping is lazy and
            // runs when the view enumerates Entries.
            Entries = entries.Select(x => _mapper.Map<DriverLogEntryDisplay>(x));

            IsLoading = false;
        }

        protected override void NavigateBack(object args)
        {
            // Back is turned into a HomeMenuPressed event so the host decides where to go instead
            // of this tab popping itself.
            _homeMenuPressedEventManager
                ?.HandleEvent(this, new EventArgs(), nameof(HomeMenuPressed));
        }

        private async void RequestChangeDutyStatus(HosOperatorDutyStatus newStatus)
        {
            // The change is recorded as entered by the operator before the status is read back, so
            // the read returns the new status.
            await _coDriverLogService.RecordDutyStatusChange(newStatus, HosRecordOrigin.EnteredByOperator);
            CurrentDutyStatus = await _coDriverLogService.GetOperatorDutyStatusAsync();
            // Entries are only reloaded right away when the visible date is today, since only
            // today's log gains the new event.
            if (CurrentDate.Date == DateTimeOffset.Now.Date)
            {
                RetrieveEntriesForDate(CurrentDate);
            }
            await RefreshAsync();
        }
        
        private async void RowTapped(IDriverLogEntry entry)
        {
            await Navigator.PushAsync<LogEntryDetailsViewModel>(logVm => logVm.Init(entry, true));
        }

        private async void SwitchCoDriver()
        {
            // Switching is allowed unless the current operator status is Driving. A missing
            // monitoring service gives null, which also allows it.
            if (_dutyStatusMonitoringService?.CurrentOperatorStatus != HosOperatorDutyStatus.Driving)
            {
                await Navigator.PushAsync<SwitchToCoDriverLoginViewModel>();
            }
            else
            {
                Log.Warning("CoDriverTabViewModel - Unable to switch codriver while driving");
                await _popUpService.DisplayAlert(Strings.CoDriverTab_UnableToSwitch_Title, Strings.CoDriverTab_UnableToSwitch_Message, Strings.OK);
            }
        }

        private async void RemoveCoDriver()
        {
            // The co-driver is only cleared if the user confirms the popup. Passing
            // shouldRecordToLog asks the context service to log the removal.
            if (await _popUpService.DisplayAlert(Strings.CoDriverTab_RemovePopup_Title,
                Strings.CoDriverTab_RemovePopup_Body,
                Strings.CoDriverTab_RemovePopup_Confirm,
                Strings.CoDriverTab_RemovePopup_Cancel))
            {
                await _driverContextService.SetCurrentCoDriverAsync(null, shouldRecordToLog: true);
            }
        }

        /// <summary>
        /// These ITabViewModel hooks need no work for this tab.
        /// </summary>
        public void TabAdded()
        {
           
        }

        public void TabRemoved()
        {
           
        }
    }
}
