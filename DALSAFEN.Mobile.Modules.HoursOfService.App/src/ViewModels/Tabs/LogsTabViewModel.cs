/*
 * Extends the shared history tab logic into the driver's logs tab. Tapping a row opens that
 * entry's detail page, and back navigation raises HomeMenuPressed through a weak event manager
 * instead of leaving the page. GetExtraEntriesAsync supplies the date's certification entries.
 * Setting IsActive to false clears cached data and runs the disappearing logic.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Linq;
using AutoMapper;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Tabs;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using DALSAFEN.Shared.HoursOfService.Common.Services;
using System.Windows.Input;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs
{
    internal class LogsTabViewModel : BaseHistoryTabViewModel, IViewModelFor<LogsTabView>, ITabViewModel
    {
        public ICommand RowTappedCommand { get; set; }
        public ICommand NavigateHomeCommand { get; set; }

        public bool IsActive
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public event EventHandler HomeMenuPressed
        {
            add => _homeMenuPressedEventManager?.AddEventHandler(value, nameof(HomeMenuPressed));
            remove => _homeMenuPressedEventManager?.RemoveEventHandler(value, nameof(HomeMenuPressed));
        }

        /// <summary>
        /// A WeakEventManager holds the HomeMenuPressed handlers so subscribers are not kept alive
        /// by this view model.
        /// </summary>
        private readonly WeakEventManager _homeMenuPressedEventManager = new WeakEventManager();

        public LogsTabViewModel(IDriverLogService driverLogService,
            IHosRulesService hosRulesService,
            IHosDateContext hosDateContext,
            IHosCalculationService hosCalculationService,
            IDutyExemptionService exemptionService,
            IMapper mapper)
            : base(driverLogService, hosRulesService, hosDateContext, hosCalculationService, exemptionService, mapper)
        {
            RowTappedCommand = new LoggingCommand<IDriverLogEntry>(RowTapped, "User selected a row from the log", this);
        }

        private async void RowTapped(IDriverLogEntry entry)
        {
            // The detail page is initialised with false here, while the co-driver tab passes true
            // for the same call.
            await Navigator.PushAsync<LogEntryDetailsViewModel>(logVm => logVm.Init(entry, false));
        }

        protected override void NavigateBack(object args)
        {
            // The host receives HomeMenuPressed and chooses the destination, so this tab never
            // pops itself.
            _homeMenuPressedEventManager
                ?.HandleEvent(this, new EventArgs(), nameof(HomeMenuPressed));
        }

        /// <summary>
        /// Certification entries for the loaded date are added to the base entries.
        /// </summary>
        protected override Task<IEnumerable<IDriverLogEntry>> GetExtraEntriesAsync(DateTime date)
        {
            return _driverLogService.GetCertificationEntriesForDate(date);
        }

        public void TabAdded()
        {

        }

        public void TabRemoved()
        {

        }

        /// <summary>
        /// When the tab becomes inactive, resets the cached data and treats the tab as disappearing.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // This override sees every property change, so it filters for IsActive turning false.
            // Becoming active again does nothing here.
            if (propertyName == nameof(IsActive) && !IsActive)
            {
                ResetCacheData();
                OnDisappearing();
            }
        }
    }
}
