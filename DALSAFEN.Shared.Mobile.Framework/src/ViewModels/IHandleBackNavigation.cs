using System.Windows.Input;

namespace DALSAFEN.Shared.Mobile.Framework.ViewModels
{
    /// <summary>
    /// A view model that takes the hardware back button itself through its NavigateBackCommand.
    /// </summary>
    public interface IHandleBackNavigation
    {
        ICommand NavigateBackCommand { get; }
    }
}
