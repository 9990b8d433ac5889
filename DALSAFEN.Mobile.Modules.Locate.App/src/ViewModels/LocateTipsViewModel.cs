using System;
using System.Windows.Input;
using DALSAFEN.Mobile.Modules.Locate.App.Views;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.Locate.App.ViewModels
{
    public class LocateTipsViewModel : BaseViewModel, IViewModelFor<LocateTipsView>
    {
        public LocateTipsViewModel(IDeviceInfoAccessor deviceInfoAccessor)
        {
            // One block of tips applies to a single device maker only.
            IsSamsung = string.Equals(deviceInfoAccessor?.Manufacturer, "samsung", StringComparison.OrdinalIgnoreCase);
        }

        public bool IsSamsung { get; }

        /// <summary>
        /// The same back request the hardware back key makes; the state moves back.
        /// </summary>
        public ICommand BackCommand => NavigateBackCommand;
    }
}
