/*
 * Replaces the shell's items from a bindable list and intercepts the hardware back button. Back
 * presses go first to the topmost popup, then to a page view model that handles back navigation;
 * at the root of the navigation stack the press is swallowed, and only then does Shell's default
 * handling run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using DALSAFEN.Mobile.InTheField.App.Views;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using DALSAFEN.Shared.Mobile.Framework.Extensions;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.InTheField.App
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting this bindable property replaces the whole shell item collection through
        /// ItemsChanged.
        /// </summary>
        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(
                "Items",
                typeof(IList<ShellItem>),
                typeof(AppShell),
                null,
                propertyChanged: ItemsChanged
            );

        private static void ItemsChanged(BindableObject sender, object oldValue, object newValue)
        {
            var appShell = sender as AppShell;
            if (appShell == null)
            {
                return;
            }

            // A null or non-list value leaves current items untouched; otherwise they are cleared
            // and the new items copied in order.
            if (newValue is IList<ShellItem> list)
            {
                appShell.Items.Clear();
                foreach (var item in list)
                {
                    appShell.Items.Add(item);
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            var popupNavigation = PopupNavigation.Instance;
            if (popupNavigation?.PopupStack?.Count() > default(int))
            {
                // The topmost popup's view model handles back itself, and returning true consumes
                // the press.
                if ((popupNavigation.PopupStack.LastOrDefault()?.BindingContext) is IHandleBackNavigation handleBackNavigationPopup)
                {
                    handleBackNavigationPopup.NavigateBackCommand?.Execute(null);
                    return true;
                }
                ((CurrentPage?.BindingContext as IViewModel)?.Navigator)?.PopAsync();

                // When the current page's view model has no navigator, the top popup is popped
                // directly instead; neither pop is awaited.
                if ((((CurrentPage?.BindingContext as IViewModel)?.Navigator) == null))
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance?.PopAsync();
                }

                return true;
            }


            if ((CurrentPage?.BindingContext) is IHandleBackNavigation handleBackNavigation)
            {
                handleBackNavigation.NavigateBackCommand?.Execute(null);
                return true;
            }


            // With fewer than two pages stacked, the press is consumed so the app is not closed.
            if (CurrentPage?.Navigation?.NavigationStack?.Count() < 2)
            {
                return true;
            }

            // Returning false leaves the press unhandled by the shell.
            if (CurrentPage is WelcomeView)
            {
                return false;
            }

            return base.OnBackButtonPressed();
        }
    }
}
