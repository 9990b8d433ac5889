/*
 * Backs the user guide page with a parameterless view model that adds no members beyond its base
 * class.
 */
using DALSAFEN.Mobile.Modules.HoursOfService.App.Views;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels
{
    internal class UserGuideViewModel : BaseViewModel, IViewModelFor<UserGuidePage>, IHandleBackNavigation
    {
        #region Lifecycle

        public UserGuideViewModel() {}

        #endregion
    }
}
