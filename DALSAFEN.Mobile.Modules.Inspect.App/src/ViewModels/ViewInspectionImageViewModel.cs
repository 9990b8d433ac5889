/*
 * Full-screen image view model that adds back-navigation support to a single-image view model.
 * Going back is always allowed. HandleNavigateBack and dismissing the image both raise
 * OnNavigateBackRequested, and the lifecycle hooks do nothing.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Navigation;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.XamarinForms.ViewModels;
using DALSAFEN.Shared.XamarinForms.Views;

namespace DALSAFEN.Mobile.Modules.Inspect.App.ViewModels
{
    internal class ViewInspectionImageViewModel : SingleImageViewModel, IViewModelFor<FullScreenImageView>, IViewModel, INavigateBack
    {
        public AsyncEvent<ViewModelEventArgs> OnNavigateBackRequested { get; set; }

        public ICommand NavigateBackCommand { get; set; }

        public bool IsModal => false;

        public IViewModelNavigator Navigator { get; set; }

        public Task<bool> CanNavigateBack()
        {
            return Task.FromResult(true);
        }

        public Task HandleNavigateBack(object source)
        {
            return OnNavigateBackRequested.InvokeAsync(source, new ViewModelEventArgs(null));
        }


        #region UNUSED INTERFACE METHODS
        public void OnAppearing() { }

        public void OnDisappearing() { }

        public void OnFirstAppearing() { }

        public void OnReappearing() { }
        #endregion

        /// <summary>
        /// Dismissing is treated as a request to go back.
        /// </summary>
        public override void OnDismiss()
        {
            // The returned task is not awaited, so OnDismiss returns before the handlers finish.
            HandleNavigateBack(null);
        }
    }
}
