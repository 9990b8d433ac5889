/*
 * Empty view model for the loading view; it holds no state, commands or logic of its own.
 */
using DALSAFEN.Mobile.InTheField.App.Views;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;

namespace DALSAFEN.Mobile.InTheField.App.ViewModels
{
    class ApplicationLoadingViewModel : BaseViewModel, IViewModelFor<LoadingView>
    {
        public ApplicationLoadingViewModel()
        {
        }
    }
}
