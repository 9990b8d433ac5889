/*
 * Adapts the static Shell.Current to IShell so the navigator can use the shell without touching
 * the static directly. Every member tolerates a missing current shell: setters and event add or
 * remove do nothing, and getters return null, or false for FlyoutIsPresented.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALSAFEN.Shared.Mobile.Framework.Navigation
{
    public class XamarinFormsShell : IShell
    {
        public ShellItem CurrentItem
        {
            set { if (Shell.Current != null) Shell.Current.CurrentItem = value; }
            get { return Shell.Current?.CurrentItem; }
        }

        public bool FlyoutIsPresented { 
            set { if (Shell.Current != null) Shell.Current.FlyoutIsPresented = value; }
            get { return Shell.Current?.FlyoutIsPresented ?? false; }
        }

        public IList<ShellItem> Items => Shell.Current?.Items;

        public Page CurrentPage => Shell.Current?.CurrentPage;

        /// <summary>
        /// Handlers attach to whichever shell is current at subscription time; a shell that becomes
        /// current later does not carry them.
        /// </summary>
        public event EventHandler<ShellNavigatingEventArgs> Navigating
        {
            add { if (Shell.Current != null) Shell.Current.Navigating += value; }
            remove { if (Shell.Current != null) Shell.Current.Navigating -= value; }
        }

        public event EventHandler <ShellNavigatedEventArgs >Navigated
        {
            add { if (Shell.Current != null) Shell.Current.Navigated += value; }
            remove { if (Shell.Current != null) Shell.Current.Navigated -= value; }
        }
    }
}
