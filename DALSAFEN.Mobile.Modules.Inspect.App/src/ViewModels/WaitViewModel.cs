/*
 * Bindable title and detail text for a wait screen. The details start with a warning not to close
 * the app or turn off the device, and the title starts unset; callers can overwrite either one.
 */
using DALSAFEN.Mobile.Modules.Inspect.App.Views;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels
{
    internal class WaitViewModel : BaseViewModel, IViewModelFor<WaitView>
    {
        public WaitViewModel()
        {
            WaitDetails = "Please do not close this app or turn off your device until this process is complete.";
        }

        private string _waitTitle;
        private string _waitDetails;

        public string WaitTitle
        {
            get => _waitTitle;
            set => SetValue(ref _waitTitle, value);
        }

        public string WaitDetails
        {
            get => _waitDetails;
            set => SetValue(ref _waitDetails, value);
        }
    }
}
