/*
 * Exposes the shell surface the framework works with: navigating and navigated events, the current
 * item and page, the flyout's open state, and the item list.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DALSAFEN.Shared.Mobile.Framework.Navigation
{
    public interface IShell
    {
        event EventHandler<ShellNavigatingEventArgs> Navigating;
        event EventHandler<ShellNavigatedEventArgs> Navigated;
        ShellItem CurrentItem { get; set; }
        Page CurrentPage { get; }
        bool FlyoutIsPresented { get; set; }
        IList<ShellItem> Items { get; }
    }
}
