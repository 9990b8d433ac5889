using System;

namespace DALSAFEN.Shared.Mobile.Framework.ViewModels
{
    /// <summary>
    /// The view model of a tab: told when its tab is added or removed and whether it is the
    /// active tab; raises HomeMenuPressed to ask for the home menu.
    /// </summary>
    public interface ITabViewModel
    {
        event EventHandler HomeMenuPressed;

        bool IsActive { get; set; }

        void TabAdded();

        void TabRemoved();
    }
}
