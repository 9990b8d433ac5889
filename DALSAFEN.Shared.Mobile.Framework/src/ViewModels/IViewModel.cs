/*
 * Declares the view model contract: back-navigation hooks, a read-only modal flag, a settable
 * navigator, and callbacks for appearing and disappearing.
 */
using System.Windows.Input;
using DALSAFEN.Shared.Mobile.Framework.Common.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Navigation;

namespace DALSAFEN.Shared.Mobile.Framework.ViewModels
{
    public interface IViewModel
    {
        AsyncEvent<ViewModelEventArgs> OnNavigateBackRequested { get; set; }

        ICommand NavigateBackCommand { get; set; }
        bool IsModal { get; }

        /// <summary>
        /// The setter lets whoever creates the view model supply the navigator after construction.
        /// </summary>
        IViewModelNavigator Navigator { get; set; }

        void OnFirstAppearing();

        void OnReappearing();

        void OnAppearing();

        void OnDisappearing();
        
    }
}
