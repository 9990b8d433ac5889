/*
 * Lists recent uncertified duty days and keeps the title showing their count. The first refresh
 * loads the whole list. Later refreshes on appearing only recheck the last selected day and drop
 * it once it is certified, while pull-to-refresh forces a full reload on the main thread. A
 * counter of running refreshes keeps IsLoading true until all overlapping refreshes end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Models;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class UncertifiedLogsListViewModel : BaseViewModel, IViewModelFor<UncertifiedLogsListPage>
    {
        #region Members

        /// <summary>
        /// Each RefreshAsync increments this at its start and decrements it at its end. For
        /// example, a pull-to-refresh started during the appearance refresh makes it 2; when the
        /// first of them ends it drops to 1 and IsLoading stays true.
        /// </summary>
        private int _refreshInProgressCount;
        private readonly ICertificationService _certificationService;
        private readonly IDutyDayService _dutyDayService;
        private readonly IPlatformServices _platformServices;

        public ObservableCollection<IDutyDayWithDetails> UncertifiedDays
        {
            get => GetValue<ObservableCollection<IDutyDayWithDetails>>();
            set => SetValue(value);
        }

        /// <summary>
        /// On a refresh that is not forced, RefreshAsync rechecks this day and clears the property
        /// before doing so.
        /// </summary>
        public IDutyDayWithDetails SelectedDay
        {
            get => GetValue<IDutyDayWithDetails>();
            set => SetValue(value);
        }

        public bool Refreshing
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }        

        public ICommand UncertifiedLogEntrySelectedCommand { get; set; }
        public ICommand PullToRefreshCommand { get; set; }

        #endregion

        #region Lifecycle

        public UncertifiedLogsListViewModel(
            ICertificationService certificationService,
            IDutyDayService dutyDayService,
            IPlatformServices platformServices
            )
        {
            _certificationService = certificationService;
            _dutyDayService = dutyDayService;
            _platformServices = platformServices;

            UncertifiedLogEntrySelectedCommand = new LoggingCommand<IDutyDayWithDetails>(NavigateToUncertifiedLogEntry, "User selected uncertified log entry", this);
            PullToRefreshCommand = new LoggingCommand(PullToRefresh, "User pulled to refresh log entries", this);

            IsLoading = true;
            Title = Strings.UncertifiedLogs_Title;
        }

        private void NavigateToUncertifiedLogEntry(IDutyDayWithDetails details)
        {
            // The details page gets the day through Init. SelectedDay is not set by this method.
            Navigator.PushAsync<UncertifiedLogsDetailsViewModel>(vm => vm.Init(details));
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            _ = RefreshAsync();
        }

        private void PullToRefresh()
        {
            // Refreshing is set before the dispatch and cleared inside the main-thread callback
            // once the forced reload finishes.
            Refreshing = true;
            _platformServices.BeginInvokeOnMainThread(async () =>
            {
                    await RefreshAsync(true);
                    Refreshing = false;
            });
        }

        private async Task RefreshAsync(bool force = false)
        {
            IsLoading = true;
            _refreshInProgressCount++;

            // A full load happens when nothing has been loaded yet or when the caller forces it.
            if (UncertifiedDays == null || force)
            {
                IEnumerable<IDutyDayWithDetails> uncertifiedDays;

                if (UncertifiedDays == null)
                {
                    uncertifiedDays = await _certificationService.GetRecentUncertifiedDutyDays(true, force);
                    // A null service result becomes an empty collection, so UncertifiedDays is
                    // non-null after the first load.
                    UncertifiedDays = new ObservableCollection<IDutyDayWithDetails>(uncertifiedDays ?? Enumerable.Empty<IDutyDayWithDetails>());
                }
                else
                {
                    // Forced reloads reuse the same collection instance. It is emptied before the
                    // fetch, so the list shows nothing until the new items are added one by one.
                    UncertifiedDays.Clear();

                    uncertifiedDays = await _certificationService.GetRecentUncertifiedDutyDays(true, force);
                    foreach (var day in uncertifiedDays ?? Enumerable.Empty<IDutyDayWithDetails>())
                    {
                        UncertifiedDays.Add(day);
                    }
                }
            }
            else if (SelectedDay != null)
            {
                // The selection is saved and cleared, so the next unforced refresh skips the
                // recheck unless a new day has been selected.
                var saveDetails = SelectedDay;
                SelectedDay = null;
                var matchDay = await _dutyDayService.GetByIdAsync(saveDetails.Id);

                if (matchDay != null)
                {
                    // Only a day that now has CertifiedOn leaves the list. A day the service can
                    // no longer find stays in the list.
                    if (matchDay.CertifiedOn.HasValue)
                    {
                        UncertifiedDays.Remove(saveDetails);
                    }
                }
            }

            if (UncertifiedDays?.Any() == true)
            {
                // For example, three days give "(3) " followed by the title.
                Title = $"({UncertifiedDays.Count()}) {Strings.UncertifiedLogs_Title}";
            }
            else
            {
                Title = Strings.UncertifiedLogs_Title;
            }

            _refreshInProgressCount--;
            // IsLoading stays true while another refresh is still in flight.
            IsLoading = _refreshInProgressCount != 0;
        }

        protected override void NavigateBack(object args)
        {
            Navigator.PopAsync();
        }

        #endregion
    }
}
