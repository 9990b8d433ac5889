/*
 * Navigates with a Shell plus the popup plugin's stack, and feeds back navigation not started here
 * into the state machine. A flag marks pops that Back starts itself. Any other Shell pop or
 * pop-to-root is cancelled and replayed as TransitionToPreviousAsync, keeping the state history in
 * step with the pages.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DALSAFEN.Shared.Mobile.Framework.StateMachines
{
    public class ShellNavigator : INavigator
    {
        protected readonly Shell Shell;
        private readonly IStateMachine _stateMachine;

        /// <summary>
        /// True only from Back setting it until the Navigating event raised by its PopAsync
        /// consumes it.
        /// </summary>
        private bool _initiatedBackNavigation;

        public INavigation Navigation => Shell?.Navigation;

        public ShellNavigator(Shell shell, IStateMachine stateMachine)
        {
            Shell = shell;
            _stateMachine = stateMachine;

            Shell.Navigating += Shell_Navigating;
        }

        /// <summary>
        /// This is an async void event handler. e.Cancel runs before the first await, so the
        /// cancellation is applied while the event is still being raised.
        /// </summary>
        protected virtual async void Shell_Navigating(object sender, ShellNavigatingEventArgs e)
        {
            if (e.Source == ShellNavigationSource.Pop || e.Source == ShellNavigationSource.PopToRoot)
            {
                if (!_initiatedBackNavigation)
                {
                    e.Cancel();
                    await _stateMachine.TransitionToPreviousAsync();
                }
                else
                {
                    // Consumes the flag so the next pop from the user is intercepted again.
                    _initiatedBackNavigation = false;
                }
            }
        }

        public virtual async Task PushPage(Page page)
        {
            // Popup pages go onto the popup stack rather than the Shell's navigation stack.
            if (page is PopupPage popupPage)
            {
                await PopupNavigation.Instance.PushAsync(popupPage);
            }
            else
            {
                await Shell.Navigation.PushAsync(page);
            }
        }

        public virtual async Task Back(bool animate = true)
        {
            // Back closes the topmost open popup first and touches the Shell stack only when no
            // popup is open.
            if (PopupNavigation.Instance.PopupStack?.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync(animate);
            }
            else
            {
                // Set before popping, because the Navigating event fires during PopAsync; closing
                // a popup raises no Navigating event, so the flag is set for the Shell pop only.
                _initiatedBackNavigation = true;
                await Shell.Navigation.PopAsync(animate);
            }
        }

        /// <summary>
        /// Only a ContentPage is applied, as the Shell's current item; other page types are
        /// ignored. The method completes immediately either way.
        /// </summary>
        public virtual Task SetMainPage(Page page)
        {
            if (page is ContentPage contentPage)
            {
                Shell.CurrentItem = contentPage;
            }

            return Task.CompletedTask;
        }

        public virtual Task PushModal(Page page)
        {
            return Shell.Navigation.PushModalAsync(new NavigationPage(page));
        }

        public virtual Task PopModal(bool animate = true)
        {
            return Shell.Navigation.PopModalAsync(animate);
        }
    }
}
