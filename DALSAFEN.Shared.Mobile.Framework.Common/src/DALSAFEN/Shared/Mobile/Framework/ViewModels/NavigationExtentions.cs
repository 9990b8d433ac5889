/*
 * Delegate for view model events, taking a source object and a ViewModelEventArgs.
 */
namespace DALSAFEN.Shared.Mobile.Framework.ViewModels
{
    public delegate void ViewModelEventHandler(object source, Common.ViewModels.ViewModelEventArgs e);
}
