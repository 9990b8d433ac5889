/*
 * Called on a view model when its popup is dismissed.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.ViewModels
{
    public interface IDismissPopupViewModel
    {
        void Dismissed();
    }
}
