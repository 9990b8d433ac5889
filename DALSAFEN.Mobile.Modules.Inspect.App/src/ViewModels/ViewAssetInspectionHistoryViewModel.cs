/*
 * View model for a screen listing one asset's inspection history, with pull-to-refresh. Starting
 * an inspection and tapping an item are forwarded to subscribers through async events; for a
 * tapped item, its inspection is unwrapped first. Tapping an error indicator opens a resend popup
 * and marks the list for reloading, which happens the next time the screen appears. A manual
 * refresh reloads through the base class's LoadData and always clears IsRefreshing.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels
{
    internal class ViewAssetInspectionHistoryViewModel : BaseAssetInspectionHistoryViewModel, IViewModelFor<ViewAssetInspectionHistoryView>
    {
        public ViewAssetInspectionHistoryViewModel(
            ISecurityContextAccessor securityContextAccessor,
            IInspectContextAccessor contextAccessor,
            IAssetInspectionHistoryService assetInspectionHistoryService)
            : base(securityContextAccessor, contextAccessor, assetInspectionHistoryService)
        {
            ErrorIndicatorTappedCommand = new Command<Common.Models.Inspections.IInspection>(ErrorIndicatorTapped);
            IsLoading = true;
        }

        /// <summary>
        /// Set only after the resend popup has been pushed. OnAppearing uses it once and clears it
        /// before reloading.
        /// </summary>
        private bool _refreshInspection = false;

        public AsyncEvent<ViewModelEventArgs> OnItemTapped;
        public AsyncEvent<ViewModelEventArgs> OnStartInspection;

        private ICommand _startInspectionCommand;
        private ICommand _itemTappedCommand;
        private ICommand _refreshHistoryCommand;

        public bool IsRefreshing
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// Each command is created on first access and the same instance is reused after that.
        /// </summary>
        public ICommand StartInspectionCommand =>
            _startInspectionCommand ?? (_startInspectionCommand = new Command(async arg => await DoStartInspection(arg)));

        public ICommand ItemTappedCommand =>
            _itemTappedCommand ?? (_itemTappedCommand = new Command(async arg => await DoItemTapped(arg)));

        public ICommand RefreshHistoryCommand =>
            _refreshHistoryCommand ?? (_refreshHistoryCommand = new Command(RefreshData));

        public ICommand ErrorIndicatorTappedCommand { get; set; }

        private async Task DoStartInspection(object arg)
        {
            if (this.OnStartInspection != null)
            {
                await this.OnStartInspection.InvokeAsync(this, new ViewModelEventArgs(arg));
            }
        }

        private async Task DoItemTapped(object arg)
        {
            if (this.OnItemTapped != null)
            {
                // The argument must be an AssetHistoryInspection. Any other type fails the cast,
                // and a null argument fails when its Inspection is read.
                await this.OnItemTapped.InvokeAsync(this, new ViewModelEventArgs(((AssetHistoryInspection)arg).Inspection));
            }
        }

        /// <summary>
        /// Declared async void as a command handler. The reload flag is set only after PushAsync
        /// has completed.
        /// </summary>
        private async void ErrorIndicatorTapped(Common.Models.Inspections.IInspection inspection)
        {
            await Navigator.PushAsync<ResendInspectionPopupViewModel>(x => x.Init(inspection), true);
            _refreshInspection = true;
        }

        /// <summary>
        /// A failed load is logged rather than rethrown. The finally block clears IsRefreshing, so
        /// the refresh indicator stops whether or not the load succeeds.
        /// </summary>
        private async void RefreshData()
        {
            try
            {
                await LoadData(true);
            }
            catch (System.Exception e)
            {
                Log.Error($"{nameof(ViewAssetInspectionHistoryViewModel)} {nameof(RefreshData)} Exception: {e}");
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Reloads only when the resend popup has marked the list. The flag is cleared before the
        /// await, so an appearance that overlaps this one does not trigger a second reload.
        /// </summary>
        public override async void OnAppearing()
        {
            base.OnAppearing();

            if (_refreshInspection)
            {
                _refreshInspection = false;
                await LoadData(false);
            }
        }
    }
}
