/*
 * View model for a tab that shows the current motor carrier's name and USDOT number and offers
 * commands for about, user guide and carrier info. Each command wraps its handler in a
 * LoggingCommand with a message. The about and user guide handlers push a page through the
 * Navigator. Back navigation does not pop a page; it raises HomeMenuPressed through a
 * WeakEventManager, which holds subscribers weakly so this view model does not keep them alive.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Tabs;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs
{
    class MoreTabViewModel : BaseViewModel, IViewModelFor<MoreTabView>, ITabViewModel
    {
        private readonly IDriverContextService _driverContextService;

        public event EventHandler HomeMenuPressed
        {
            add => _homeMenuPressedEventManager?.AddEventHandler(value);
            remove => _homeMenuPressedEventManager?.RemoveEventHandler(value);
        }
        private readonly WeakEventManager _homeMenuPressedEventManager = new WeakEventManager();

        /// <summary>
        /// Both carrier properties are computed on each read and yield null when the service or its
        /// current carrier is null.
        /// </summary>
        public string MotorCarrierName => _driverContextService?.CurrentMotorCarrier?.Name;
        public string MotorCarrierId => _driverContextService?.CurrentMotorCarrier?.USDOTNo;

        public bool IsActive { get; set; }

        public ICommand ViewCarrierInfoCommand { get; set; }
        public ICommand ViewAboutCommand { get; set; }
        public ICommand ViewUserGuideCommand { get; set; }

        public MoreTabViewModel(IDriverContextService driverContextService)
        {
            ViewAboutCommand = new LoggingCommand(ViewAbout, "User requested about", this);
            ViewCarrierInfoCommand = new LoggingCommand(ViewCarrierInfo, "User requested carrier info", this);
            // ViewUserGuide returns a Task, unlike ViewAbout, so it is wrapped in an async lambda.
            ViewUserGuideCommand = new LoggingCommand( async () => { await ViewUserGuide(); }, "User requested user guide", this);

            _driverContextService = driverContextService;
        }

        private async Task ViewUserGuide()
        {
            await Navigator.PushAsync<UserGuideViewModel>(null, true);
        }

        private void ViewCarrierInfo()
        {
        }

        private async void ViewAbout()
        {
            await Navigator.PushAsync<AboutViewModel>(null, true);
        }

        protected override void NavigateBack(object args)
        {
            // Overrides back navigation so that, instead of leaving the tab, subscribers to
            // HomeMenuPressed are notified with empty EventArgs.
            _homeMenuPressedEventManager?.HandleEvent(this, new EventArgs(), nameof(HomeMenuPressed));
        }

        #region ITabViewModel

        public void TabAdded()
        {
        }

        public void TabRemoved()
        {
        }

        #endregion
    }
}
