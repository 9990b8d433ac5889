/*
 * View model for a list of inspections that passes the user's actions to async events: start
 * inspection, item selected and refresh requested. It holds the inspections collection and a
 * refreshing flag for binding, but it never fills Inspections itself. Tapping an error indicator
 * opens a resend popup and marks the list, so the next appearance refreshes it through the same
 * guarded refresh path.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels
{
    internal class ViewInspectionHistoryViewModel : BaseViewModel, IViewModelFor<ViewInspectionHistoryView>
    {
        /// <summary>
        /// Set once the resend popup has been pushed, and cleared by OnAppearing before it
        /// refreshes.
        /// </summary>
        private bool _refreshInspection = false;
        public AsyncEvent<ViewModelEventArgs> OnStartInspection;
        public AsyncEvent<ViewModelEventArgs> OnItemSelected;
        /// <summary>
        /// Subscribers do the actual reload; this view model only raises the event and manages
        /// IsRefreshing around it.
        /// </summary>
        public AsyncEvent<ViewModelEventArgs> OnRefreshRequested;
        private ObservableCollection<IInspection> _inspections;
        private bool _isRefreshing;
        private ICommand _startInspectionCommand;
        private ICommand _itemTappedCommand;
        private ICommand _refreshCollectionCommand;

        public ObservableCollection<IInspection> Inspections
        {
            get => _inspections;
            set => SetValue(ref _inspections, value);
        }
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetValue(ref _isRefreshing, value);
        }
        /// <summary>
        /// Commands are created on first access and cached in their backing fields.
        /// </summary>
        public ICommand StartInspectionCommand =>
            _startInspectionCommand ?? (_startInspectionCommand = new Command(async arg => await DoStartInspection(arg)));

        public ICommand ItemTappedCommand =>
            _itemTappedCommand ?? (_itemTappedCommand = new Command(async arg => await DoItemTapped(arg)));

        public ICommand RefreshCollectionCommand =>
            _refreshCollectionCommand ?? (_refreshCollectionCommand = new Command(async arg => await DoRefreshCollection(arg)));

        public ViewInspectionHistoryViewModel()
        {
            ErrorIndicatorTappedCommand = new Command<IInspection>(ErrorIndicatorTapped);
        }

        public ICommand ErrorIndicatorTappedCommand { get; set; }

        /// <summary>
        /// The flag is cleared before the await, so a second appearance during the refresh does not
        /// queue another one. A refresh already running makes DoRefreshCollection return at once.
        /// </summary>
        public override async void OnAppearing()
        {
            base.OnAppearing();

            if (_refreshInspection)
            {
                _refreshInspection = false;
                await DoRefreshCollection(null);
            }
        }

        private async void ErrorIndicatorTapped(IInspection inspection)
        {
            await Navigator.PushAsync<ResendInspectionPopupViewModel>(x => x.Init(inspection), true);
            _refreshInspection = true;
        }

        /// <summary>
        /// The catch covers only exceptions thrown while the handlers are being started. A fault
        /// inside the returned task reaches the command that awaits it.
        /// </summary>
        private Task DoStartInspection(object arg)
        {
            try
            {
                return OnStartInspection?.InvokeAsync(this, new ViewModelEventArgs(arg)) ?? Task.CompletedTask;
            }
            catch (System.Exception e)
            {
                Log.Error(e, "While starting inspection");
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// The argument is passed on as is, without being unwrapped. With no subscriber, a
        /// completed task is returned.
        /// </summary>
        private Task DoItemTapped(object arg) => OnItemSelected?.InvokeAsync(this, new ViewModelEventArgs(arg)) ?? Task.CompletedTask;

        /// <summary>
        /// IsRefreshing doubles as a guard against overlapping refreshes. For example, a
        /// pull-to-refresh made while an appearance-triggered refresh is still running returns
        /// immediately and raises no event.
        /// </summary>
        private async Task DoRefreshCollection(object arg)
        {
            if (IsRefreshing)
            {
                return;
            }

            IsRefreshing = true;
            // With no subscriber a completed task is awaited; IsRefreshing is always reset afterwards.
            try
            {
                await (OnRefreshRequested?.InvokeAsync(this, new ViewModelEventArgs(arg)) ?? Task.CompletedTask);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

    }
}
