/*
 * Back navigation contract. It holds a settable async event for back requests, checks whether
 * going back is allowed, and handles going back for a given source.
 */
using System.Threading.Tasks;

namespace DALSAFEN.Shared.Mobile.Framework.Common.ViewModels
{
    public interface INavigateBack
    {
        AsyncEvent<ViewModelEventArgs> OnNavigateBackRequested { get; set; }

        Task<bool> CanNavigateBack();

        Task HandleNavigateBack(object source);
    }
}
